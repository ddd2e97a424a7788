/*
 * Runs a proofed unenroll of the current Windows user's PIN factor as soon as the page loads. On
 * success it moves to PIN entry, and otherwise to a failure page. Page_Loaded first builds the
 * home and exit confirmers, each with its own cancel dialog, and Page_Unloaded disposes them, so
 * the confirmers exist only while the page is loaded. AuthenticateUser passes the main window's
 * handle to the engine action and signals the unenroll to outside listeners before navigating.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.PinManagement
{
    /// <summary>
    /// Interaction logic for Authenticate.xaml
    /// </summary>
    public partial class Authenticate : Page
    {
        private Navigator navigator;
        /// <summary>
        /// Set in Page_Loaded and cleared in Page_Unloaded, as is exitConfirmer.
        /// </summary>
        private PtdPageHomeConfirmer homeConfirmer;
        private PtdPageExitConfirmer exitConfirmer;

        public Authenticate()
        {
            this.InitializeComponent();
            this.navigator = new Navigator();
        }

        /// <summary>
        /// Setup results after this page has been loaded
        /// </summary>
        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CancelDialog homeCancelDialog = new CancelDialog(
                Properties.Resources.PinManagement_Cancel_Title,
                Properties.Resources.PinManagement_Cancel_Text,
                Properties.Resources.PinManagement_Cancel_Yes,
                Properties.Resources.PinManagement_Cancel_No);
            CancelDialog pageCancelDialog = new CancelDialog(
                Properties.Resources.PinManagement_ConfirmExit_Title,
                Properties.Resources.PinManagement_ConfirmExit_Text,
                Properties.Resources.PinManagement_ConfirmExit_Yes,
                Properties.Resources.PinManagement_ConfirmExit_No);
            // The home confirmer is tied to HomeButton and its own cancel dialog; both confirmers
            // report an abort through OnAbortCallback.
            this.homeConfirmer = new PtdPageHomeConfirmer(this.navigator, this.HomeButton, homeCancelDialog, () => OnAbortCallback());
            this.exitConfirmer = new PtdPageExitConfirmer(pageCancelDialog, () => OnAbortCallback());

            try
            {
                this.AuthenticateUser();
            }
            catch (Exception exc)
            {
                // Only exceptions thrown synchronously from AuthenticateUser reach this catch,
                // since its task is not awaited. This failure page shows the exception message and
                // sets no retry page.
                MfaFactorManagement.Diagnostics.Log("PinManagement", Diagnostics.Severity.FAILURE, "ManagePIN.Authenticate.Page_Loaded: Unexpected exception: " + exc.Message);
                FailurePage failurePage = new FailurePage(FailurePage.EnrollmentStatus.Hidden);
                failurePage.Heading = Properties.Resources.PinLanding_Title_Text;
                failurePage.Description = Properties.Resources.Error_Unexpected;
                failurePage.ErrorMessage = exc.Message;
                this.navigator.Navigate(failurePage);
            }
        }

        private void OnAbortCallback()
        {
        }

        /// <summary>
        /// Dispose the home and exit confirmers upon unload
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both fields are nulled after disposal so the disposed confirmers are not used again.
            this.exitConfirmer.Dispose();
            this.exitConfirmer = null;
            this.homeConfirmer.Dispose();
            this.homeConfirmer = null;
        }

        /// <summary>
        /// Authenticate the user and, if success, unenroll and show the next page
        /// Else display a failure
        /// </summary>
        private async Task AuthenticateUser()
        {
            // Built up front so the nonzero-result path and the exception path show the same
            // heading and description. TryAgainPage is a fresh Authenticate, so retrying reruns
            // the whole unenroll on load.
            FailurePage failurePage = new FailurePage(FailurePage.EnrollmentStatus.Hidden);
            failurePage.Heading = Properties.Resources.PinLanding_Title_Text;
            failurePage.Description = Properties.Resources.PinManagement_Authenticate_Reset_Failed;
            failurePage.TryAgainPage = new Authenticate();

            GALDEZO.MFA.Adapter.UiContext uiContext = new GALDEZO.MFA.Adapter.UiContext();
            Window window = Application.Current.MainWindow;

            // With no main window, hwnd keeps its default value.
            if (window != null)
            {
                uiContext.hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            }

            Diagnostics.Log("PinManagement", Diagnostics.Severity.DEBUG, "About to perform the engine action ProofeddUnenrollUser");

            try
            {
                using (GALDEZO.MFA.Adapter.ProofedUnenrollFactor authenticateAction = new GALDEZO.MFA.Adapter.ProofedUnenrollFactor(System.Security.Principal.WindowsIdentity.GetCurrent().User, new PinFactor().EngineName, uiContext))
                {
                    // Zero means success; any other value becomes the failure page's ErrorCode.
                    // For example, a result of 5 navigates to the failure page with ErrorCode 5.
                    int err = await authenticateAction.ExecuteAsync();

                    if (err == 0)
                    {
                        // Raised only on success, before navigating to PIN entry so the user can
                        // set a new PIN.
                        ExternalEvents.SignalFactorUnenrolled();
                        this.navigator.Navigate(new PinEnroll.PINEntry());
                    }
                    else
                    {
                        failurePage.ErrorCode = err;
                        this.navigator.Navigate(failurePage);
                    }
                }
            }
            catch (Exception exc)
            {
                Diagnostics.Log("PinManagement", Diagnostics.Severity.FAILURE, "Proofed PIN unenroll failed: " + exc.Message);
                this.navigator.Navigate(failurePage);
            }

            // clean up
            this.homeConfirmer.Action = null;
            // Reached on every outcome, since the catch does not rethrow, so both confirmers end
            // with no action.
            this.exitConfirmer.Action = null;
        }
    }
}
