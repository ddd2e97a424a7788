/*
 * Backs the page shown after the engine reports the factor enrolled. All texts come from the
 * factor model on every read. The tip's visibility follows the model's IsSuccessTipVisible flag.
 * Done runs whatever delegate the owner supplies.
 */
using System;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Common;
using System.Windows;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class SuccessViewModel : ExternalEngineEnrollBase
    {
        public SuccessViewModel(Action done, IExternalFactorModel factorModel)
        {
            // The enrollment owner passes navigator.NavigateHome here.
            Done = new EmptyCommand(done);
            _factorModel = factorModel;
        }

        public string ExternalEnrollment_EngineEnrollment_Success_SuccessMessage { get { return _factorModel.EnrollmentSuccessMessage(); } }
        public string ExternalEnrollment_EngineEnrollment_Success_Status { get { return _factorModel.EnrollmentSuccessStatus(); } }
        public string ExternalEnrollment_EngineEnrollment_Success_StatusLabel { get { return _factorModel.SuccessStatusLabel(); } }
        public string ExternalEnrollment_EngineEnrollment_Sucess_InfoTip { get { return _factorModel.EnrollmentSuccessInfoTip(); } }
        public Visibility TipVisibility
        {
            get
            {
                // Only an explicit false collapses the tip so it takes no layout space; any other
                // value shows it.
                if ( _factorModel.IsSuccessTipVisible == false)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public string ExternalEnrollment_EngineEnrollment_Success_IntoTipHeader { get { return _factorModel.EnrollmentSuccessTipHeader(); } }
        public string ExternalEnrollment_EngineEnrollment_Success_ReturnHome { get { return _factorModel.EnrollmentSuccessReturnHome(); } }

        public EmptyCommand Done { get; set; }

        IExternalFactorModel _factorModel;
    }
}
