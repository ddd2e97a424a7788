/*
 * Provides the success view and its view model for a completed external enrollment. The view's
 * code only loads its XAML. The view model wraps the given done action in a Done command and
 * fetches each message, status, tip and return-home string from the factor model whenever it is
 * read.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    /// <summary>
    /// Interaction logic for Success.xaml
    /// </summary>
    public partial class Success : UserControl
    {
        public Success()
        {
            InitializeComponent();
        }
    }

    class SuccessViewModel : ExternalEngineEnrollBase
    {
        private IExternalFactorModel _factorModel;

        /// <summary>
        /// done becomes the Done command's action; the caller passes the navigation back to the
        /// home page.
        /// </summary>
        public SuccessViewModel(Action done, IExternalFactorModel factorModel)
        {
            Done = new EmptyCommand(done, null);
            _factorModel = factorModel;
        }
        public EmptyCommand Done
        {
            get; set;
        }

        /// <summary>
        /// None of these getters store their text, so what the view shows follows the model each
        /// time a binding reads it.
        /// </summary>
        public string ExternalEnrollment_EngineEnrollment_Success_SuccessMessage
        {
            get { return _factorModel.EnrollmentSuccessMessage(); }
        }
        public string ExternalEnrollment_EngineEnrollment_Success_Status
        {
            get { return _factorModel.EnrollmentSuccessStatus(); }
        }
        public string ExternalEnrollment_EngineEnrollment_Success_StatusLabel
        {
            get { return _factorModel.SuccessStatusLabel(); }
        }
        public string ExternalEnrollment_EngineEnrollment_Sucess_InfoTip
        {
            get { return _factorModel.EnrollmentSuccessInfoTip(); }
        }
        public string ExternalEnrollment_EngineEnrollment_Success_IntoTipHeader
        {
            get { return _factorModel.EnrollmentSuccessTipHeader(); }
        }

        public string ExternalEnrollment_EngineEnrollment_Success_ReturnHome
        {
            get { return _factorModel.EnrollmentSuccessReturnHome(); }
        }
    }
}
