using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Factors;
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Navigator = MfaFactorManagement.Common.Navigator;
using Diag = MfaFactorManagement.Diagnostics;

namespace MfaFactorManagement.PinEnroll
{
    /// <summary>
    /// Interaction logic for PINEntry.xaml
    /// </summary>
    public partial class PINEntry : Page
    {
        /// <summary>
        /// The pad reports only whether each digit was unique or repeated, never the digit itself,
        /// so the stage decides which counter each event feeds.
        /// </summary>
        enum Stage { EnterPin, ConfirmPin };
        /// <summary>
        /// Counters hold digit counts, not digits. Unique and repeated track the first entry,
        /// confirmDigits tracks the retype, and ClearState resets all three to zero.
        /// </summary>
        int uniqueDigits;
        int repeatedDigits;
        int confirmDigits;
        Stage stage;

        /// <summary>
        /// Set only while the using block in EnrollUser runs and null otherwise. OnPtdReady reads
        /// its Ui.
        /// </summary>
        EnrollPtdFactor action;

        Navigator navigator;
        PtdPageHomeConfirmer homeConfirmer;
        PtdPageExitConfirmer exitConfirmer;

        PinFactor _pinFactor;

        /// <summary>
        /// Implements the state of the PtdPage in the Clear state
        /// </summary>
        void ClearState()
        {
            uniqueDigits = repeatedDigits = confirmDigits = 0;
            stage = Stage.EnterPin;
        }

        /// <summary>
        /// Handle the Click event of the button labeled "Clear" on a PtdPage, and its
        /// equivalents.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Additional event data</param>
        void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The counters are reset before the indicators are redrawn so the dots and ticks show
            // an empty entry. The Restart button also uses this handler to return to the first
            // entry.
            ClearState();
            UpdatePolicyIndicators();
            PinPad.Reset();
        }



        /// <summary>
        /// Perform the engine action of enrolling a user.
        /// </summary>
        /// <returns>The <c>Task</c> representing the asynchronous enrollment.</returns>
        async Task EnrollUser()
        {
            Diagnostics.Log("PinEnroll", Diagnostics.Severity.DEBUG, "Perform the engine action of enrolling a user.");

            int returnCode;

            try
            {
                // The action is disposed when the block exits, on success, on a failure code or on
                // an exception.
                using (action = new EnrollPtdFactor(WindowsIdentity.GetCurrent().User, _pinFactor.EngineName))
                {
                    homeConfirmer.Action = action;
                    exitConfirmer.Action = action;
                    // OnPtdReady passes action.Ui to the PinPad, so it must be subscribed before
                    // ExecuteAsync starts.
                    action.PtdReady += OnPtdReady;

                    // The error control is wired before execution so engine error messages can
                    // hide MainContent and show through PinError.
                    PinError.Navigator = navigator;
                    PinError.Ui = action.Ui;
                    PinError.ToHide = MainContent;
                    action.Ui.SetErrorMessageHandler(PinError.ErrorMessageHandler);

                    returnCode = await action.ExecuteAsync();

                    // Zero means enrolled. Any other value is shown as the failure page's error
                    // code.
                    if (returnCode == 0)
                    {
                        MfaFactorManagement.Common.ExternalEvents.SignalFactorEnrolled();
                        navigator.Navigate(new Success());
                    }
                    else
                    {
                        var fp = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
                        fp.Description = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_enrollment_failed_Text;
                        fp.Heading     = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text;
                        fp.ErrorCode   = returnCode;
                        // A fresh page is used for retry so the counters and the action start
                        // anew.
                        fp.TryAgainPage = new PINEntry();
                        navigator.Navigate(fp);
                    }
                    

                }

            }
            catch (Exception e)
            {
                // No return code exists on this path, so the failure page shows no error code.
                Diagnostics.Log("PinEnroll", Diagnostics.Severity.FAILURE, $"PIN enroll failed: {e.Message}");
                var fp = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
                fp.Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text;
                fp.Description = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_enrollment_failed_Text;
                fp.TryAgainPage = new PINEntry();
                navigator.Navigate(fp);
            }

            // The references are dropped after disposal so the confirmers never hold a disposed
            // action.
            homeConfirmer.Action = null;
            exitConfirmer.Action = null;
            action = null;
        }

        /// <summary>
        /// Handle the Click event of the "Next" button.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Additional event data</param>
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // The first-entry counts are kept for the PIN dots, and only the pad's own counter is
            // reset for the retype.
            stage = Stage.ConfirmPin;
            PinPad.ResetDigitCounter();
            UpdatePolicyIndicators();
        }

        /// <summary>
        /// Event handler for the PtdReady event provided by the PtdAction helper
        /// </summary>
        public virtual void OnPtdReady()
        {
            try
            {
                ClearState();
                UpdatePolicyIndicators();
                PinPad.OnPtdReady(action.Ui);
            }
            catch (Exception e)
            {
                Diag.Log("PinEnroll", Diag.Severity.FAILURE, e.Message);
            }
        }

        private void Page_Init(object sender, EventArgs e)
        {
            // This is null when discovery returns no factor or a non-PinFactor. Page_Loaded checks
            // for that.
            _pinFactor = (DiscoveryApi.GetInstance().GetFactor(PinFactor.factorDeclarationName()) as PinFactor);
        }

        /// <summary>
        /// Event handler for the Page.Loaded event. Sets up the PIN so it can
        /// be checked, and graphical aids are set up so users can see whether
        /// they have met the requirements.
        /// </summary>
        /// <param name="sender">The object that invoked the event</param>
        /// <param name="e">The event data</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Diag.Log("PinEnroll", Diag.Severity.DEBUG, $"The page has been loaded");
            homeConfirmer = new PtdPageHomeConfirmer
            (
                navigator,
                HomeButton,
                new CancelDialog(
                    Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Cancel_Enrollment_Text,
                    Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Confirmation_Text,
                    Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Yes__Cancel_Enrollment_Text,
                    Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_No_Text
                ),
                OnAbortCallback
            );

            exitConfirmer = new PtdPageExitConfirmer
            (
                new CancelDialog(
                    Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Exit_Application_Text,
                    Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_ExitConfirmation_Text,
                    Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Yes__Exit_Text,
                    Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_No_Text
                ),
                OnAbortCallback
            );

            // Both limits being zero is treated as an unreadable policy. UpdatePolicyIndicators
            // also requires a non-null factor.
            if (_pinFactor == null || (_pinFactor.MinUnique == 0 && _pinFactor.MinDigits == 0))
            {
                Diag.Log("PinEnroll", Diag.Severity.FAILURE, "Could not read PIN complexity from DiscoveryAPI policy");
                var fp = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled)
                {
                    Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text,
                    Description = Properties.Resources.PINEntry_Page_Loaded_The_policy_is_not_available_Text
                };
                navigator.Navigate(fp);
            }
            else
            {
                try
                {
                    UpdatePolicyIndicators();
                    // The indicators are drawn before enrollment starts so the policy is visible
                    // while the pad is prepared.
                    EnrollUser();
                }
                catch (Exception ex)
                {
                    Diag.Log("PinEnroll", Diag.Severity.FAILURE, $"PINEntry.Page_Loaded: Unexpected exception: {ex.Message}");

                    var fp = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled)
                    {
                        Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text,
                        Description = Properties.Resources.PINEntry_Page_Loaded_There_was_an_unexpected_error_Text,
                        ErrorMessage = ex.Message
                    };
                    navigator.Navigate(fp);
                }
            }
        }

        void OnAbortCallback()
        {
            // The confirmers call this on abort, and it hides the secure pad.
            PinPad.Visibility = Visibility.Hidden;
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both confirmers are created in Page_Loaded, so they are null here if Loaded never
            // ran.
            exitConfirmer.Dispose();
            exitConfirmer = null;
            homeConfirmer.Dispose();
            homeConfirmer = null;
        }

        /// <summary>
        /// Initialize a new instance of the <c>PINEntry</c> class.
        /// </summary>
        public PINEntry()
        {
            InitializeComponent();
            navigator = new Navigator();
        }

        /// <summary>
        /// Handle the EngineError event of the PinPad.
        /// </summary>
        private void PinPad_EngineError(int errorCode)
        {
            var fp = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
            fp.Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text;
            fp.Description = Properties.Resources.PINEntry_PinPad_EngineError_The_secure_PIN_pad_could_not_be_shown_Text;
            fp.ErrorCode = errorCode;
            navigator.Navigate(fp);
        }

        /// <summary>
        /// Handle the RepeatedButton event from the PinPad control
        /// </summary>
        private void PinPad_RepeatedButton()
        {
            // In the confirm stage, unique and repeated digits each add one confirm digit because
            // the policy is checked on the first entry only.
            if (stage == Stage.EnterPin)
            {
                repeatedDigits++;
            }
            else
            {
                confirmDigits++;
            }

            UpdatePolicyIndicators();
        }

        /// <summary>
        /// Handle the UniqueButton event from the PinPad control
        /// </summary>
        private void PinPad_UniqueButton()
        {
            if (stage == Stage.EnterPin)
            {
                uniqueDigits++;
            }
            else
            {
                confirmDigits++;
            }

            UpdatePolicyIndicators();
        }


        /// <summary>
        /// Handle the Sleep event from the PinPad control
        /// </summary>
        private void PinPad_Sleep()
        {
            // Going to Landing shows the sleep notice below its body text.
            navigator.Navigate(new Landing(Properties.Resources.Operation_Aborted_Sleep));
        }

        /// <summary>
        /// Handle the Click event of the button labeled "Submit" on a PtdPage, 
        /// and its equivalents.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Additional event data</param>
        void Submit_Click(object sender, RoutedEventArgs e)
        {
            // The pad sends the PIN, and this page never holds the digits.
            PinPad.Submit();
        }

        /// <summary>
        /// Update the indicators on the page to reflect the user's progress in
        /// meeting the PIN policy.
        /// </summary>
        void UpdatePolicyIndicators()
        {
            UniqueIndicator.Text = string.Format(Properties.Resources.PINEntry_UpdatePolicyIndicators_Required_number_of_unique_digits__Text, _pinFactor.MinUnique);
            DigitsIndicator.Text = string.Format(Properties.Resources.PINEntry_UpdatePolicyIndicators_Minimum_number_of_digits__Text, _pinFactor.MinDigits);

            InitialButtons.Visibility = stage == Stage.EnterPin ? Visibility.Visible : Visibility.Hidden;
            RetypeUi.Visibility = stage == Stage.ConfirmPin ? Visibility.Visible : Visibility.Hidden;

            // For example, with MinUnique 4 and MinDigits 6, 4 unique plus 2 repeated meets both
            // rules. 3 unique plus 3 repeated meets the digit count but not the unique count.
            bool uniqueCompliant = uniqueDigits >= _pinFactor.MinUnique;
            UniqueIndicatorCompliant.Visibility = uniqueCompliant ?  Visibility.Visible : Visibility.Hidden;
            UniqueIndicatorNonCompliant.Visibility = !uniqueCompliant ?  Visibility.Visible : Visibility.Hidden;

            bool digitsCompliant = (uniqueDigits + repeatedDigits) >= _pinFactor.MinDigits;
            DigitsIndicatorCompliant.Visibility = digitsCompliant ? Visibility.Visible : Visibility.Hidden;
            DigitsIndicatorNonCompliant.Visibility = !digitsCompliant ? Visibility.Visible : Visibility.Hidden;

            // Next needs both rules met. Submit needs only one confirm digit, because the two
            // entries are not compared on this page.
            Next.Visibility   = stage == Stage.EnterPin  & uniqueCompliant & digitsCompliant ? Visibility.Visible : Visibility.Hidden;
            Submit.Visibility = stage == Stage.ConfirmPin & confirmDigits > 0                  ? Visibility.Visible : Visibility.Hidden;

            // The dots show counts only, so the PIN itself never reaches this page.
            PIN.Content = new string('⚫', uniqueDigits + repeatedDigits);
            ConfirmPIN.Content = new string('⚫', confirmDigits);
        }
    }
}
