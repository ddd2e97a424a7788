/*
 * Backs the page shown when the engine reports enrollment still in progress. It wraps the caller's
 * retry delegate and the sign-in options launcher as commands. Its texts and the link visibility
 * come from the factor model again on every read.
 */
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Common;
using System;
using System.Windows;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class EnrollExternalViewModel : ExternalEngineEnrollBase
    {
        readonly ExternalFactor _externalFactor;

        public EnrollExternalViewModel(Action del, ExternalFactor externalFactor, bool already_shown = false)
        {
            _externalFactor = externalFactor;
            Retry = new EmptyCommand(del);
            // The owner passes true only when this page is reached again after a recheck.
            AlreadyShown = already_shown;

            // The command runs the base class launcher, which blocks until the spawned shell
            // exits.
            Link = new EmptyCommand(() => { SignInOptionsLink(); });
        }

        public EmptyCommand Retry { get; set; }
        public EmptyCommand Link { get; set; }
        
        public bool AlreadyShown { get; set; }
        
        public string ExternalEnrollment_EngineEnrollment_EnrollExternal_Description { get { return _externalFactor.FactorModel.EngineEnrollmentDescription(); } }

        public string ExternalEnrollment_EngineEnrollment_EnrollExternal_ErrorDetail { get { return _externalFactor.FactorModel.EngineEnrollmentErrorDetails(); } }

        public string ExternalEnrollment_EngineEnrollment_EnrollExternal_Retry { get { return _externalFactor.FactorModel.EngineEnrollmentRetry(); } }

        public Visibility LinkVisability { get { return _externalFactor.FactorModel.DisplayWindowsSignonLink(); } }
    }
}
