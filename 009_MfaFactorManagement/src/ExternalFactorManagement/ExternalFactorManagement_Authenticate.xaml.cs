/*
 * Runs an unenroll engine action for the current Windows user as soon as the page loads, using the
 * model's engine name. While the action runs, the main window is disabled. The integer result, or
 * an exception's HResult, decides where to navigate. Zero signals the unenrollment and moves on to
 * Summary or FactorStatus. Anything else opens a failure page whose retry leads back to Landing.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using System;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace MfaFactorManagement.ExternalFactorManagement
{
    /// <summary>
    /// Interaction logic for Authenticate.xaml
    /// </summary>
    public partial class Authenticate : Page
    {
        private readonly IExternalFactorModel _factorModel;

        private Navigator _navigator = new Navigator();

        public Authenticate(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
            this.DataContext = new AuthenticateViewModel(_factorModel);
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        public async void OnLoaded(object s, RoutedEventArgs e)
        {
            UiContext uiContext = new UiContext();
            Window mainWindow = Application.Current.MainWindow;
            if (mainWindow != null)
            {
                // Without a main window, hwnd stays at its default value; otherwise the engine
                // gets the main window's handle.
                uiContext.hwnd = new WindowInteropHelper(mainWindow).Handle;
            }

            Diagnostics.Log("ExternalFactorManagement", Diagnostics.Severity.DEBUG, "About to perform the engine action ProofeddUnenrollUser");

            try
            {
            using (ProofedUnenrollFactor Unenroll = new ProofedUnenrollFactor(WindowsIdentity.GetCurrent().User, _factorModel.EngineName(), uiContext))
            {
                // The main window stays disabled while the engine action is awaited; the catch
                // block re-enables it because an exception skips the line after the await.
                Application.Current.MainWindow.IsEnabled = false;
                int result = await Unenroll.ExecuteAsync();
                Application.Current.MainWindow.IsEnabled = true;

                EvaluateResult(result);
            }
            }
            catch (Exception ex)
            {
                Application.Current.MainWindow.IsEnabled = true;
                Diagnostics.Log("ExternalFactorManagement", Diagnostics.Severity.FAILURE, "Unenrollment threw: " + ex);
                // The exception's HResult feeds the same result routing, so a throw ends on the
                // failure page unless HResult happens to be zero.
                EvaluateResult(ex.HResult);
            }
           
        }

        private void EvaluateResult(int result)
        {
            Diagnostics.Log("ExternalManagement", Diagnostics.Severity.FAILURE, _factorModel.EngineName() + " unenrollment failed with error: " + result.ToString("x"));

            if (result == 0)
            {
                ExternalEvents.SignalFactorUnenrolled();

                // Fingerprint factors on an OS with major version 10 or higher go to Summary; for
                // example version 10.0 does and 6.3 does not. Every other success returns to
                // FactorStatus.
                if (_factorModel is FingerprintFactorModel && Environment.OSVersion.Version.Major >= 10)
                {
                    _navigator.Navigate(new Summary(_factorModel));
                    return;
                }

                _navigator.Navigate(new FactorStatus());
            }
            else
            {
                FailurePage errorPage = new FailurePage(FailurePage.EnrollmentStatus.Hidden)
                {
                    Heading = _factorModel.EngineEnrollmentPageTitle(), 
                    Description = _factorModel.EnrollmentManagementFailureDescription(),
                    ErrorCode = result,
                    TryAgainPage = new Landing(_factorModel),
                };

                _navigator.Navigate(errorPage);
            }
        }
    }
}
