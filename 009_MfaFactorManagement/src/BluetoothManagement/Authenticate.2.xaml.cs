/*
 * Runs the authenticated Bluetooth unenroll as soon as the page loads, with no user input.
 * Page_Loaded sets up the home and exit confirmers, then starts ExecuteAction. ExecuteAction calls
 * the engine's proofed unenroll for the current Windows user and moves on to a success page or a
 * failure page. When the action ends, it clears both confirmers' actions. Page_Unloaded disposes
 * the confirmers and sets them to null, so it must run only after Page_Loaded has created them.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.BluetoothEnroll;
using MfaFactorManagement.Properties;
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace MfaFactorManagement.BluetoothManagement
{
    /// <summary>
    /// Interaction logic for Authenticate.xaml
    /// </summary>
    public partial class Authenticate : Page
    {
        /// <summary>
        /// Stores the factor and the enrollment type for later; no engine work starts until the
        /// page is loaded.
        /// </summary>
        public Authenticate(AFactor AFactor, SecurityEnrollmentType eType)
        {
            InitializeComponent();
            navigator = new Navigator();
            factor = AFactor;
            enrolledType = eType;
        }

        Navigator navigator;
        /// <summary>
        /// Created in Page_Loaded and disposed in Page_Unloaded; ExecuteAction also writes to both
        /// confirmers after its await.
        /// </summary>
        PtdPageHomeConfirmer homeConfirmer;
        PtdPageExitConfirmer exitConfirmer;

        AFactor factor;
        /// <summary>
        /// Picks between the secure and the soft Bluetooth engine name in ExecuteAction.
        /// </summary>
        SecurityEnrollmentType enrolledType;
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CancelDialog CancelConfirmation = new CancelDialog(Properties.Resources.BTManagement_Cancel_Title, Properties.Resources.BTManagement_Cancel_Text, Properties.Resources.BTManagement_Cancel_Yes, Properties.Resources.BTManagement_Cancel_No);
            CancelDialog ExitConfirmation = new CancelDialog(Properties.Resources.BTManagement_ConfirmExit_Title, Properties.Resources.BTManagement_ConfirmExit_Text, Properties.Resources.BTManagement_ConfirmExit_Yes, Properties.Resources.BTManagement_ConfirmExit_No);

            homeConfirmer = new PtdPageHomeConfirmer(navigator, HomeButton, CancelConfirmation, null);
            exitConfirmer = new PtdPageExitConfirmer(ExitConfirmation, null);

            // start the action right away
            try
            {
                ExecuteAction();
            }
            catch (Exception ex)
            {
                // Any exception that reaches here goes to the log and to a failure page; unlike
                // ExecuteAction's own failure page, this one has no TryAgainPage.
                Diagnostics.Log("BluetoothManagement", Diagnostics.Severity.FAILURE, "Authenticate.Page_Loaded: Unexpected exception: " + ex.Message);
                FailurePage failurePage = new FailurePage(Common.FailurePage.EnrollmentStatus.Hidden);
                failurePage.Heading = Properties.Resources.BTManagement_Title;
                failurePage.Description = Properties.Resources.Error_Unexpected;
                failurePage.ErrorMessage = ex.Message;
                navigator.Navigate(failurePage);
            }
        }

        private async Task ExecuteAction()
        {
            // The failure page is built before the engine call so that the non-success result path
            // and the exception path share it; its TryAgainPage leads back to a Landing page for
            // the same factor.
            FailurePage failurePage = new FailurePage(Common.FailurePage.EnrollmentStatus.Hidden);
            failurePage.Heading = Properties.Resources.BTManagement_Title;
            failurePage.Description = Properties.Resources.BTManagement_Authenticate_Reset_Failed;
            failurePage.TryAgainPage = new Landing(factor);

            // Secure enrollments map to SecureEngineName; any other SecurityEnrollmentType value
            // maps to SoftEngineName.
            string engineName = enrolledType == SecurityEnrollmentType.Secure ? BluetoothFactor.SecureEngineName : BluetoothFactor.SoftEngineName;

            UiContext uiContext = new UiContext();
            // With no main window the hwnd stays at its default value, so the engine gets a
            // UiContext with no owner window.
            if (Application.Current.MainWindow != null)
            {
                uiContext.hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            }

            Diagnostics.Log("BluetoothManagement", Diagnostics.Severity.DEBUG, "About to perform the engine action ProofedUnenrollUser");
            try
            {
                // The unenroll runs for the SID of the process's current Windows identity, and the
                // using block disposes the action on every path, including an exception from
                // ExecuteAsync.
                using (ProofedUnenrollFactor action = new ProofedUnenrollFactor(WindowsIdentity.GetCurrent().User, engineName, uiContext))
                {
                    int result = await action.ExecuteAsync();
                    if (result == Common.PluginResults.IafSuccess)
                    {
                        // Other listeners hear about the unenroll only on success, and before the
                        // page changes.
                        ExternalEvents.SignalFactorUnenrolled();
                        navigator.Navigate(new AuthenticationSuccessful(factor));
                    }
                    else
                    {
                        // Any result other than IafSuccess counts as failure, and the raw code is
                        // shown on the failure page.
                        failurePage.ErrorCode = result;
                        navigator.Navigate(failurePage);
                    }
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Log("BluetoothManagement", Diagnostics.Severity.FAILURE, "Authenticated Bluetooth unenroll failed: " + ex.Message);
                navigator.Navigate(failurePage);
            }

            // The actions are cleared on both the success path and the failure path, after the
            // navigation has been requested.
            homeConfirmer.Action = null;
            exitConfirmer.Action = null;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Dispose followed by null makes any later use of the confirmers on this page fail at
            // once instead of working on disposed objects.
            exitConfirmer.Dispose();
            exitConfirmer = null;

            homeConfirmer.Dispose();
            homeConfirmer = null;
        }
    }
}
