/*
 * Runs an identity-proofed Bluetooth unenrollment for the current Windows user as soon as the page
 * loads, and then moves to a success or failure page. Page_Loaded first builds the home and exit
 * confirmers, then starts ExecuteAction without waiting for it. ExecuteAction picks an engine name
 * from the enrollment type and passes the main window handle through a UiContext. It treats a zero
 * result from ProofedUnenrollFactor as success, and any other result or an exception as failure.
 * Page_Unloaded disposes both confirmers, which ExecuteAction touches again once it finishes.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.PinManagement;
using Windows = System.Windows;
using WinInterop = System.Windows.Interop;
using Resources = MfaFactorManagement.Properties.Resources;
using System.Windows.Interop;



namespace MfaFactorManagement.BluetoothManagement
    {
        public partial class Authenticate : System.Windows.Controls.Page
        {
            #region private members

            /// <summary>
            /// Created in the constructor; both confirmers share it, and every outcome page is
            /// navigated to through it.
            /// </summary>
            private Navigator navigator;
            private PtdPageHomeConfirmer homeConfirmer;
            private PtdPageExitConfirmer exitConfirmer;
            /// <summary>
            /// Handed on to the success page and to the Landing page that the failure page's
            /// try-again option opens.
            /// </summary>
            private AFactor factor;
            /// <summary>
            /// Only the Secure value selects the secure engine; any other value selects the soft
            /// engine.
            /// </summary>
            private MfaFactorManagement.Model.Factors.SecurityEnrollmentType enrolledType;
            #endregion



            #region Initialization

            public Authenticate(AFactor AFactor, SecurityEnrollmentType eType)
            {
                InitializeComponent();

                this.navigator = new Navigator();
                this.factor = AFactor;
                this.enrolledType = eType;
            }


            /// <summary>
            /// Builds the confirmers here rather than in the constructor because HomeButton is
            /// passed in and must already exist. ExecuteAction reads the confirmers at its end, so
            /// they have to be built before it starts.
            /// </summary>
            private void Page_Loaded(object sender, RoutedEventArgs e)
            {
            
                var cancelDialog = new CancelDialog(MfaFactorManagement.Properties.Resources.BTManagement_Cancel_Title,
                    MfaFactorManagement.Properties.Resources.BTManagement_Cancel_Text, MfaFactorManagement.Properties.Resources.BTManagement_Cancel_Yes, MfaFactorManagement.Properties.Resources.BTManagement_Cancel_No);
                var exitDialog = new CancelDialog(MfaFactorManagement.Properties.Resources.BTManagement_ConfirmExit_Title,
                    MfaFactorManagement.Properties.Resources.BTManagement_ConfirmExit_Text, MfaFactorManagement.Properties.Resources.BTManagement_ConfirmExit_Yes, MfaFactorManagement.Properties.Resources.BTManagement_ConfirmExit_No);

                this.homeConfirmer = new PtdPageHomeConfirmer(this.navigator, this.HomeButton, cancelDialog, null);
                this.exitConfirmer = new PtdPageExitConfirmer(exitDialog, null);

    

                 // Because ExecuteAction is not awaited, Page_Loaded returns while the unenroll is
                 // still running; ExecuteAction sends its own failures to the failure page.
                 try
                {
                    // NOTE: We intentionally do not await the task as we don't want the OnLoaded event handler to block.
                    this.ExecuteAction();
                }
                catch (Exception ex)
                {
                    Diagnostics.Log("BluetoothManagement", Diagnostics.Severity.FAILURE,
                        "Authenticate.Page_Loaded: Unexpected exception: " + ex.Message);

                    var failurePage = new FailurePage(FailurePage.EnrollmentStatus.Hidden);
                    failurePage.Heading = MfaFactorManagement.Properties.Resources.BTManagement_Title;
                    failurePage.Description = MfaFactorManagement.Properties.Resources.Error_Unexpected;
                    failurePage.ErrorMessage = ex.Message;
                    this.navigator.Navigate(failurePage);
                }
            }

            /// <summary>
            /// Disposes the confirmers built in Page_Loaded and sets the fields to null so a
            /// disposed instance is not used again.
            /// </summary>
            private void Page_Unloaded(object sender, RoutedEventArgs e)
            {
                this.exitConfirmer.Dispose();
                this.exitConfirmer = null;

                this.homeConfirmer.Dispose();
                this.homeConfirmer = null;
            }
            #endregion



            #region event handlers


            private async Task ExecuteAction()
            {
                // Built before the attempt so that both the non-zero result path and the exception
                // path show the same heading, description and try-again target.
                var failurePage = new FailurePage(FailurePage.EnrollmentStatus.Hidden);
                failurePage.Heading = MfaFactorManagement.Properties.Resources.BTManagement_Title;
                failurePage.Description = MfaFactorManagement.Properties.Resources.BTManagement_Authenticate_Reset_Failed;
                failurePage.TryAgainPage = new BluetoothManagement.Landing(this.factor);

                // Example: Secure gives BluetoothFactor.SecureEngineName, and any other enrollment
                // type gives BluetoothFactor.SoftEngineName.
                string factorType = this.enrolledType == SecurityEnrollmentType.Secure
                    ? BluetoothFactor.SecureEngineName
                    : BluetoothFactor.SoftEngineName;


                // When there is no main window, hwnd keeps the default value that UiContext gives
                // it.
                var uiContext = new UiContext();
                var window = Windows.Application.Current.MainWindow;
                if (window != null)
                {
                    uiContext.hwnd = new WinInterop.WindowInteropHelper(window).Handle;
                }


                Diagnostics.Log("BluetoothManagement", Diagnostics.Severity.DEBUG,
                    "About to perform the engine action ProofedUnenrollUser");

                try
                {
                    int result;
                    // The action is bound to the current user's SID, and the using block disposes
                    // it once the awaited result comes back.
                    using (ProofedUnenrollFactor action = new ProofedUnenrollFactor(
                        WindowsIdentity.GetCurrent().User, factorType, uiContext))
                    {

                        result = await action.ExecuteAsync();
                    }


                    // Zero is the only success value. Any other code, for example 5, is stored on
                    // the failure page as its ErrorCode.
                    if (result == 0)
                    {
                        // Announces the unenrollment before moving on, so the signal goes out
                        // before the success page loads.
                        ExternalEvents.SignalFactorUnenrolled();
                        navigator.Navigate(new AuthenticationSuccessful(this.factor));
                    }
                    else
                    {
                        failurePage.ErrorCode = result;
                        this.navigator.Navigate(failurePage);
                    }
                }
                catch (Exception ex)
                {
                    Diagnostics.Log("BluetoothManagement",
                        Diagnostics.Severity.FAILURE,
                        "Authenticated Bluetooth unenroll failed: " + ex.Message);

                    // On an exception the failure page has no ErrorCode set; only the message is
                    // written to the log.
                    this.navigator.Navigate(failurePage);
                }

                // Every path reaches this point after navigating, because both result branches and
                // the catch fall through to here.
                this.homeConfirmer.Action = null;
                this.exitConfirmer.Action = null;

            }

            #endregion
        }
    
}
