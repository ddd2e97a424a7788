using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace MfaFactorManagement.PinEnroll
{
    /// <summary>
    /// Interaction logic for PINEntry.xaml
    /// </summary>
    public partial class PINEntry : Page
    {
        /// <summary>
        /// The amount of unique digits the user entered
        /// </summary>
        private int uniqueDigits;
        /// <summary>
        /// The amount of repeated digits the user entered
        /// </summary>
        private int repeatedDigits;
        /// <summary>
        /// The amount of digits the user enterd while confirming the pin
        /// </summary>
        private int confirmDigits;
        /// <summary>
        /// The current stage of the pin enrollment. <see cref="Stage"/>
        /// </summary>
        private Stage stage;
        /// <summary>
        /// The pin enroll ptd factor action
        /// </summary>
        private EnrollPtdFactor action;
        /// <summary>
        /// The navigator class used to abstract navigation
        /// </summary>
        private Common.Navigator navigator;
        /// <summary>
        /// Handles the PTD home depending on enroll progress
        /// </summary>
        private Common.PtdPageHomeConfirmer homeConfirmer;
        /// <summary>
        /// Handles the PTD exit depending on enroll progress
        /// </summary>
        private Common.PtdPageExitConfirmer exitConfirmer;

        /// <summary>
        /// Used to track the stage of enrolling the Pin
        /// </summary>
        private enum Stage
        {
            EnterPin,
            ConfirmPin
        }

        /// <summary>
        /// The constructor of the PTD pin enroll page
        /// </summary>
        public PINEntry()
        {
            InitializeComponent();
            this.navigator = new Common.Navigator();
        }

        /// <summary>
        /// Clears the entered pin
        /// </summary>
        private void ClearState()
        {
            this.uniqueDigits = 0;
            this.repeatedDigits = 0;
            this.confirmDigits = 0;
            // Every reset returns to the entry stage, so a clear during confirmation restarts the
            // whole PIN rather than only the retyped part.
            this.stage = Stage.EnterPin;
        }

        /// <summary>
        /// Handles the clear button click event
        /// </summary>
        /// <param name="sender">Event's sender</param>
        /// <param name="e">Event's arguments</param>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            ClearState();
            // Indicators are refreshed before the pad resets so the counters shown match the
            // zeroed state.
            UpdatePolicyIndicators();
            PinPad.Reset();
        }

        /// <summary>
        /// Enrolls the user by calling the engine and perform the appropriate actions
        /// depending on its return value
        /// </summary>
        private async Task EnrollUser()
        {
            Diagnostics.Log("PinEnroll", Diagnostics.Severity.DEBUG, "Perform the engine action of enrolling a user.");
            try
            {
                // The action is disposed when this block ends, whether the engine succeeded or
                // failed; the references are nulled afterwards so no confirmer keeps using a
                // disposed instance.
                using (this.action =
                    new EnrollPtdFactor(WindowsIdentity.GetCurrent().User,
                                        new PinFactor().EngineName))
                {
                    // Update so the new instance is used
                    this.homeConfirmer.Action = action;
                    this.exitConfirmer.Action = action;

                    // The pad is only armed through OnPtdReady, which the engine raises during
                    // ExecuteAsync; the handler must be attached before execution begins.
                    this.action.PtdReady += this.OnPtdReady;
                    //Register for error reporting
                    this.PinError.Navigator = this.navigator;
                    this.PinError.Ui = this.action.Ui;
                    this.PinError.ToHide = this.MainContent;
                    this.action.Ui.SetErrorMessageHandler(this.PinError.ErrorMessageHandler);
                    // failure carries error code
                    int ret = await action.ExecuteAsync();

                    // Zero is success; any other value is an engine error code shown on the
                    // failure page.
                    if (ret == 0)
                    {
                        Common.ExternalEvents.SignalFactorEnrolled();
                        this.navigator.Navigate(new Success());
                    }
                    else
                    {
                        // The retry page is a fresh instance, so counters and engine objects start
                        // over.
                        this.navigator.Navigate(new Common.FailurePage(Common.FailurePage.EnrollmentStatus.NotEnrolled)
                        {
                            Description = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_enrollment_failed_Text,
                            Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text,
                            ErrorCode = ret,
                            TryAgainPage = new PINEntry()
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception carries no engine code, so this failure page is built without an
                // ErrorCode.
                Diagnostics.Log("PinEnroll", Diagnostics.Severity.FAILURE, "PIN enroll failed: " + ex.Message);
                this.navigator.Navigate(new Common.FailurePage(Common.FailurePage.EnrollmentStatus.NotEnrolled)
                {
                    Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text,
                    Description = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_enrollment_failed_Text,
                    TryAgainPage = new PINEntry()
                });
            }

            // Clear references to engine objects
            homeConfirmer.Action = null;
            exitConfirmer.Action = null;
            this.action = null;
        }

        /// <summary>
        /// Handles the next button event
        /// </summary>
        /// <param name="sender">Event's sender</param>
        /// <param name="e">Event's arguments</param>
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // Counting moves to confirmDigits from here; the entry counters are kept so the entry
            // rules stay shown as met.
            this.stage = Stage.ConfirmPin;
            UpdatePolicyIndicators();
        }

        /// <summary>
        /// Event handler to be called when the PTD is ready for user interaction
        /// </summary>
        public virtual void OnPtdReady()
        {
            try
            {
                // Counters are reset whenever the PTD becomes ready, so digits counted before the
                // pad was live do not carry over.
                ClearState();
                UpdatePolicyIndicators();
                PinPad.OnPtdReady(action.Ui);
            }
            catch (Exception ex)
            {
                Diagnostics.Log("PinEnroll", Diagnostics.Severity.FAILURE, ex.Message);
            }
        }

        /// <summary>
        /// Handles the page loaded event and dictates what the page should do
        /// </summary>
        /// <param name="sender">Event's sender</param>
        /// <param name="e">Event's arguments</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The confirmers are created here rather than in the constructor because EnrollUser
            // assigns their Action and Page_Unloaded disposes them, so both depend on this having
            // run.
            Diagnostics.Log("PinEnroll", Diagnostics.Severity.DEBUG, "The page has been loaded");

            // Map sure page confirms home button action depending on enroll progress
            this.homeConfirmer = new Common.PtdPageHomeConfirmer(
                            this.navigator,
                            this.HomeButton,
                            new Controls.CancelDialog(
                                Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Cancel_Enrollment_Text,
                                Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Confirmation_Text,
                                Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Yes__Cancel_Enrollment_Text,
                                Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_No_Text),
                                OnAbortCallback);

            // Map sure page confirms exit button action depending on enroll progress
            this.exitConfirmer = new Common.PtdPageExitConfirmer(
                            new Controls.CancelDialog(
                                Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Exit_Application_Text,
                                Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_ExitConfirmation_Text,
                                Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Yes__Exit_Text,
                                Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_No_Text),
                                OnAbortCallback);

            try
            {
                // A policy read failure is thrown here, before enrolment starts, so the policy
                // failure page replaces the engine run.
                UpdatePolicyIndicators();
                // This task is not awaited; its own exceptions are handled inside EnrollUser, and
                // only a synchronous throw before the first await reaches the catches below.
                EnrollUser();
            }
            catch (Policy.PolicyAccessException ex)
            {
                Diagnostics.Log("PinEnroll", Diagnostics.Severity.FAILURE, "Could not read PIN complexity policy: " + ex.Message);
                var page = new Common.FailurePage(Common.FailurePage.EnrollmentStatus.NotEnrolled);
                page.Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text;
                page.Description = Properties.Resources.PINEntry_Page_Loaded_The_policy_is_not_available_Text;
                navigator.Navigate(page);
            }
            catch (Exception ex)
            {
                Diagnostics.Log("PinEnroll", Diagnostics.Severity.FAILURE, "PINEntry.Page_Loaded: Unexpected exception: " + ex.Message);
                var page = new Common.FailurePage(Common.FailurePage.EnrollmentStatus.NotEnrolled);
                page.Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text;
                page.Description = Properties.Resources.PINEntry_Page_Loaded_There_was_an_unexpected_error_Text;
                page.ErrorMessage = ex.Message;
                navigator.Navigate(page);
            }
        }

        /// <summary>
        /// The PIN pad is hidded since the abort process was initiated
        /// </summary>
        private void OnAbortCallback()
        {
            // Hiding the pad once an abort begins stops further input while the confirmation
            // dialog is open.
            this.PinPad.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handles the unloaded event
        /// </summary>
        /// <param name="sender">Event's sender</param>
        /// <param name="e">Event's arguments</param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

            // Unloaded assumes Loaded ran, because both confirmers are dereferenced without a null
            // check.
            this.exitConfirmer.Dispose();
            this.exitConfirmer = null;

            this.homeConfirmer.Dispose();
            this.homeConfirmer = null;
        }

        /// <summary>
        /// Redirect to the error page due to engine error
        /// </summary>
        /// <param name="errorCode">The error that made the engine fail</param>
        private void PinPad_EngineError(int errorCode)
        {
            this.navigator.Navigate(new Common.FailurePage(Common.FailurePage.EnrollmentStatus.NotEnrolled)
            {
                Heading = Properties.Resources.PINEntry_EnrollUser_Protected_PIN_Heading_Text,
                Description = Properties.Resources.PINEntry_PinPad_EngineError_The_secure_PIN_pad_could_not_be_shown_Text,
                ErrorCode = errorCode
            });
        }

        /// <summary>
        /// PinPad's repeated button event handler
        /// </summary>
        private void PinPad_RepeatedButton()
        {
            // Only digit counts reach this page, not digit values, so uniqueness and length are
            // judged from the counts the pad reports.
            if (this.stage == Stage.EnterPin)
            {
                this.repeatedDigits++;
            }
            else
            {
                this.confirmDigits++;
            }

            UpdatePolicyIndicators();
        }

        /// <summary>
        /// PinPad's unique button event handler
        /// </summary>
        private void PinPad_UniqueButton()
        {
            if (this.stage == Stage.EnterPin)
            {
                // A unique digit counts toward both rules: the unique rule and, together with
                // repeated digits, the length rule.
                this.uniqueDigits++;
            }
            else
            {
                this.confirmDigits++;
            }

            UpdatePolicyIndicators();
        }

        /// <summary>
        /// Redirect to the landing page due to sleeping
        /// </summary>
        void PinPad_Sleep()
        {
            this.navigator.Navigate(new Landing(Properties.Resources.Operation_Aborted_Sleep));
        }

        /// <summary>
        /// Handles the submit button event
        /// </summary>
        /// <param name="sender">Event's sender</param>
        /// <param name="e">Event's arguments</param>
        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            PinPad.Submit();
        }

        /// <summary>
        /// Updates the available policies
        /// </summary>
        private void UpdatePolicyIndicators()
        {
            // The policy is reread from the registry on every update, so a missing or malformed
            // value throws PolicyAccessException from any caller.
            var policy = new Policy.MfabPolicy(new Policy.RegistryAccess());
            int minUnique = policy.Factor_PtdFactor_Decl_MinUnique();
            int minDigits = policy.Factor_PtdFactor_Decl_MinDigits();

            this.UniqueIndicator.Text = Properties.Resources.PINEntry_UpdatePolicyIndicators_Required_number_of_unique_digits__Text + minUnique;
            this.DigitsIndicator.Text = Properties.Resources.PINEntry_UpdatePolicyIndicators_Minimum_number_of_digits__Text + minDigits;

            this.InitialButtons.Visibility = this.stage == Stage.EnterPin ? Visibility.Visible : Visibility.Hidden;
            this.RetypeUi.Visibility = this.stage == Stage.ConfirmPin ? Visibility.Visible : Visibility.Hidden;

            bool uniqueCompliant = this.uniqueDigits >= minUnique;
            this.UniqueIndicatorCompliant.Visibility = uniqueCompliant ? Visibility.Visible : Visibility.Hidden;
            this.UniqueIndicatorNonCompliant.Visibility = !uniqueCompliant ? Visibility.Visible : Visibility.Hidden;

            // Length counts every entered digit; for example 3 unique plus 2 repeated gives 5
            // against MinDigits.
            bool digitCompliant = this.uniqueDigits + this.repeatedDigits >= minDigits;
            this.DigitsIndicatorCompliant.Visibility = digitCompliant ? Visibility.Visible : Visibility.Hidden;
            this.DigitsIndicatorNonCompliant.Visibility = !digitCompliant ? Visibility.Visible : Visibility.Hidden;

            // Next appears only when both rules hold during entry, which is what gates moving to
            // confirmation.
            this.Next.Visibility = this.stage == Stage.EnterPin && uniqueCompliant && digitCompliant ? Visibility.Visible : Visibility.Hidden;
            // Submit needs at least one confirmation digit; whether the two PINs match is not
            // checked on this page.
            this.Submit.Visibility = this.stage == Stage.ConfirmPin && this.confirmDigits > 0 ? Visibility.Visible : Visibility.Hidden;

            // The mask shows one dot per digit counted, never the digits themselves.
            this.PIN.Content = new String('⚫', this.uniqueDigits + this.repeatedDigits);
            this.ConfirmPIN.Content = new String('⚫', this.confirmDigits);
        }
    }
}
