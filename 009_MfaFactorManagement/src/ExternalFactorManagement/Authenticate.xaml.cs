/*
 * Runs a proofed unenrollment of an external factor as soon as the page loads, then moves to the
 * next page based on its result. The constructor sets a view model that exposes title and info
 * text from the factor model, then subscribes OnLoaded. OnLoaded builds a ProofedUnenrollFactor
 * for the current Windows user and the model's engine, with the main window's handle in the UI
 * context, awaits it, and passes the integer result to EvaluateResult. A thrown exception is
 * reduced to its HResult, so both paths end in EvaluateResult. Zero signals the unenrollment and
 * returns to factor status; any other value shows a failure page whose retry leads back to
 * Landing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;
using Action = System.Action;

namespace MfaFactorManagement.ExternalFactorManagement
{
    /// <summary>
    /// Interaction logic for Authenticate.xaml
    /// </summary>
    public partial class Authenticate : Page
    {
        /// <summary>
        /// Shared with the view model, and used here for the engine name, the log text and the
        /// failure page strings.
        /// </summary>
        private readonly IExternalFactorModel _factorModel;

        private readonly Navigator _navigator = new Navigator();

        public Authenticate(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
            DataContext = new AuthenticateViewModel(_factorModel);
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Declared async void because it is an event handler, so the try/catch is the only place
        /// its exceptions are observed.
        /// </summary>
        public async void OnLoaded(object s, RoutedEventArgs e)
        {
            try
            {
            // The using block disposes the unenroll action only after the awaited result has been
            // evaluated and navigation has started.
            using (var pfu = new ProofedUnenrollFactor(System.Security.Principal.WindowsIdentity.GetCurrent().User, _factorModel.EngineName(), new UiContext
            {
                hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle
                 
            }))
            {
                Diagnostics.Log("ExternalFactorManagement", Diagnostics.Severity.DEBUG, "About to perform the engine action ProofeddUnenrollUser");
                var result = await pfu.ExecuteAsync();
                EvaluateResult(result);
            }
            }
            catch (Exception ex)
            {
                Diagnostics.Log("ExternalFactorManagement", Diagnostics.Severity.FAILURE, _factorModel.EngineName() + " unenrollment threw: " + ex);
                // Failures from construction, execution or disposal all reach EvaluateResult as an
                // HResult instead of leaving the page stuck.
                EvaluateResult(ex.HResult);
            }
        }


        /// <summary>
        /// Zero is the only value treated as success; every other code, including one taken from an
        /// exception, takes the failure branch.
        /// </summary>
        private void EvaluateResult(int result)
        {
            if (result == 0) // we finished the default flow
            {
                //Signal external event that the factor has been unenrolled.
                ExternalEvents.SignalFactorUnenrolled();
                _navigator.Navigate(new FactorStatus());
            }
            else
            {
                // The "x" format prints the two's-complement hex, so -2147467259 is logged as
                // 80004005.
                Diagnostics.Log("ExternalManagement", Diagnostics.Severity.FAILURE, _factorModel.EngineName() + " unenrollment failed with error: " + result.ToString("x"));
                var failurePage = new FailurePage(FailurePage.EnrollmentStatus.Hidden);
                failurePage.Heading = _factorModel.EngineEnrollmentPageTitle();
                failurePage.Description = _factorModel.EnrollmentManagementFailureDescription();
                failurePage.ErrorCode = result;
                // Retrying restarts from Landing with the same model, so the user confirms again
                // before another unenroll attempt.
                failurePage.TryAgainPage = new Landing(_factorModel);
                _navigator.Navigate(failurePage);
            }
        }


    }

    /// <summary>
    /// Both properties are computed on each read by calling the model, so they reflect whatever the
    /// model returns at binding time.
    /// </summary>
    public class AuthenticateViewModel
    {
        private IExternalFactorModel _factorModel;

        #region Properties

        public string ExternalManagement_Title => _factorModel.EnrollmentManagementLandingTitle();
        public string ExternalManagement_Authenticate_Info => _factorModel.EnrollmentManagementAuthenticateInfo();

        #endregion

        public AuthenticateViewModel(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
        }
    }
}
