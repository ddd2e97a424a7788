/*
 * Backs the view shown when an external factor is found not enrolled. It offers a retry command
 * and reads its text from the factor's model.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using System;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class EnrollExternalViewModel : ExternalEngineEnrollBase
    {
        private ExternalFactor _externalFactor;

        /// <summary>
        /// del becomes the Retry action, and already_shown is kept in AlreadyShown so the view can
        /// tell a repeat showing from the first one.
        /// </summary>
        public EnrollExternalViewModel(Action del, ExternalFactor externalFactor, bool already_shown = false)
        {
            _externalFactor = externalFactor;
            Retry = new EmptyCommand(del, null);
            AlreadyShown = already_shown;
        }
        public EmptyCommand Retry
        {
            get; set;
        }
        public bool AlreadyShown
        {
            get; set;
        }
        /// <summary>
        /// These getters query the factor model on every read, so each binding refresh gets the
        /// model's current text.
        /// </summary>
        public string ExternalEnrollment_EngineEnrollment_EnrollExternal_Description
        {
            get { return _externalFactor.FactorModel.EngineEnrollmentDescription(); }
        }
        public string ExternalEnrollment_EngineEnrollment_EnrollExternal_ErrorDetail
        {
            get { return _externalFactor.FactorModel.EngineEnrollmentErrorDetails(); }
        }
        public string ExternalEnrollment_EngineEnrollment_EnrollExternal_Retry
        {
            get { return _externalFactor.FactorModel.EngineEnrollmentRetry(); }
        }
    }
}
