/*
 * Runs the enrollment of one chosen Bluetooth device as an MFA factor and sends the user to a
 * success or failure page. Page_Loaded builds two cancel dialogs and hands them to a Home
 * confirmer and an exit confirmer, which share OnAbortCallback. It then hides the captcha control
 * and starts GetCaptcha. GetCaptcha creates an EnrollBluetoothFactor for the current Windows user,
 * lends it to both confirmers while it runs, and awaits its result. PtdReady gives the action's Ui
 * to the captcha control. EvaluateResult, the catch blocks and the captcha event handlers each
 * pick the failure page and the page a retry starts from.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CppInterface;
using System.Security.Principal;

namespace MfaFactorManagement.BluetoothEnroll
{
    /// <summary>
    /// Interaction logic for BTEnrollPhone.xaml
    /// </summary>
    public partial class BTEnrollPhone : Page
    {

        /// <summary>
        /// Copied from model.Device in the constructor, so later changes to the model's device are
        /// not seen here; name and MAC are used for logging, MAC and type for creating the action.
        /// </summary>
        protected string _device_name;
        protected byte[] _mac_address;
        protected BluetoothDeviceType _device_type;
        /// <summary>
        /// Supplies the device, the factor and the policy enrollment type, and is passed on to
        /// every retry page so the flow restarts with the same selection.
        /// </summary>
        private BluetoothEnrollmentModel _model;
        /// <summary>
        /// Created once in the constructor; every page change in this class goes through it.
        /// </summary>
        private Navigator _navigator;
        /// <summary>
        /// Created in Page_Loaded and disposed and nulled in Page_Unloaded, so both confirmers
        /// exist only between those two events.
        /// </summary>
        private PtdPageHomeConfirmer _homeConfirmer;
        private PtdPageExitConfirmer _exitConfirmer;
        /// <summary>
        /// Non-null only while the using block in GetCaptcha runs; PtdReady reads its Ui.
        /// </summary>
        protected EnrollBluetoothFactor _action;
        protected int _enrollResult = 1;

        /// <summary>
        /// model.Device must be non-null, because its fields are read here before the UI is built.
        /// </summary>
        public BTEnrollPhone(BluetoothEnrollmentModel model)
        {
            _model = model;
            _device_name = model.Device.name;
            _mac_address = model.Device.mac_address;
            _device_type = model.Device.device_type;

            InitializeComponent();
            _navigator = new Navigator();
        }

        // Unsubscribe event handlers
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposing here pairs with the creation in Page_Loaded, so a page that is loaded
            // again gets new confirmers.
            _exitConfirmer.Dispose();
            _exitConfirmer = null;

            _homeConfirmer.Dispose();
            _homeConfirmer = null;
        }

        // Subscribe event handlers
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The first dialog asks about cancelling the enrollment and goes to the Home
            // confirmer; the second asks about leaving the application and goes to the exit
            // confirmer.
            CancelDialog snbDialog = new CancelDialog(
                 Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Cancel_Enrollment_Text,
                 Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Confirmation_Text,
                 Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Yes__Cancel_Enrollment_Text,
                 Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_No_Text);

            CancelDialog exitDialog = new CancelDialog(
                 Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Exit_Application_Text,
                 Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_ExitConfirmation_Text,
                 Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Yes__Exit_Text,
                 Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_No_Text);

            // Modify ThreeStepCtr.HomeButton because if user clicks on Home, cancel confirmation
            // should be displayed
            _homeConfirmer = new PtdPageHomeConfirmer(
                _navigator, 
                ThreeStepHeaderCtr.HomeButton, 
                snbDialog, 
                OnAbortCallback);

            // Takes no navigator or button, unlike the Home confirmer, but uses the same abort
            // callback.
            _exitConfirmer = new PtdPageExitConfirmer(
                exitDialog, 
                OnAbortCallback);

            // The control starts hidden; OnAbortCallback hides it again if the user aborts.
            CaptchaControl.Visibility = Visibility.Hidden;
            // Has to run after both confirmers exist, because GetCaptcha assigns their Action; the
            // Task is not awaited, and GetCaptcha catches its own exceptions.
            GetCaptcha();
        }

        // Will be called when Ptd object is in a state to receive user input
        private void PtdReady()
        {
            try
            {
                CaptchaControl.EngineError += CaptchaControl_EngineError;

                // The captcha code is received and ready to be shown to user
                // Hide the spinner
                Diagnostics.Log(nameof(BluetoothEnroll), Diagnostics.Severity.INFO, "Hide the Spinner to show the Captcha");
                // Any exception from subscribing or from handing over the Ui ends on a failure
                // page that shows the exception message.
                CaptchaControl.OnPtdReady(_action.Ui);
            }
            catch(Exception e)
            {
                Diagnostics.Log(nameof(BluetoothEnroll), Diagnostics.Severity.FAILURE, e.Message);
                // The retry starts again at BTStartApp with the same model.
                FailurePage failurePage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled)
                    {
                        Heading = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text,
                        Description = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text,
                        ErrorMessage = e.Message,
                        TryAgainPage = new BTStartApp(_model)
                    };

                _navigator.Navigate(failurePage);
            }
        }

        private async Task GetCaptcha()
        {
            // The MAC is logged as colon-separated hex pairs: BitConverter gives "0A-1B" for bytes
            // {0x0A, 0x1B}, and Replace turns it into "0A:1B".
            Diagnostics.Log(nameof(BluetoothEnroll), 
                Diagnostics.Severity.INFO, 
                "Enrolling device \"" + _device_name + "\" with mac address \"" +
                BitConverter.ToString(_mac_address).Replace('-', ':') + "\"");

            // The action is built from the current user's SID, the factor's engine name, the MAC
            // and the device type; the using block disposes it on every exit, including when an
            // exception is thrown.
            try
            {
                // Create the EnrollBluetoothFactor action
                using (_action = new EnrollBluetoothFactor(
                            WindowsIdentity.GetCurrent().User,
                            _model.Factor.EngineName,
                            _mac_address, _device_type))
                {
                    // The confirmers get the running action only while it executes and lose it
                    // again once the result has been evaluated.
                    _homeConfirmer.Action = _action;
                    _exitConfirmer.Action = _action;

                    // Subscribe to the PtdReady event to show the captcha when ready
                    _action.PtdReady += PtdReady;

                    // Execute EnrollBluetoothFactor action
                    int result = await _action.ExecuteAsync();

                    // Evaluate the Result
                    EvaluateResult(result);

                    // These resets happen before the using block disposes the action, and only
                    // when ExecuteAsync and EvaluateResult return normally.
                    _homeConfirmer.Action = null;
                    _exitConfirmer.Action = null;
                    _action = null;
                }
            }
            catch (EngineError ex)
            {
                // This catch comes before the general one so that engine failures keep their
                // ErrorCode, which goes to both the log and the failure page.
                Diagnostics.Log($"{nameof(BluetoothEnroll)}", Diagnostics.Severity.FAILURE, $"Engine error: \"{ex.Message}\" with error code \"{ex.ErrorCode}\"");
                FailurePage failurePage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled)
                {
                    Heading = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text,
                    Description = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text,
                    ErrorCode = ex.ErrorCode,
                    TryAgainPage = new BTStartApp(_model)
                };
                _navigator.Navigate(failurePage);
            }
            catch (Exception ex)
            {
                // Any other exception leads to a failure page with neither error code nor message.
                Diagnostics.Log($"{nameof(BluetoothEnroll)}", Diagnostics.Severity.FAILURE, ex.Message);
                FailurePage failurePage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled)
                {
                    Heading = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text,
                    Description = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text,
                    TryAgainPage = new BTStartApp(_model)
                };
                _navigator.Navigate(failurePage);
            }
        }

        // Evaluate the result and navigate to a corresponding page
        private void EvaluateResult(int result)
        {
            // Zero is the only success value: listeners are signalled and the success page is
            // shown.
            if (result == 0)
            {
                ExternalEvents.SignalFactorEnrolled();
                Diagnostics.Log($"{nameof(BluetoothEnroll)}", Diagnostics.Severity.INFO, "The Device Successfully enrolled! Send an Event to the Monitor!");
                _navigator.Navigate(new BTSuccessEnrollment());
            }
            else
            {
                // The result and each MAC byte are written as unpadded hex with no separators;
                // result 5 and MAC {0x0A, 0x1B} log "error 5 ... Address a1b".
                string mac = "Bluetooth enrollment failed with error " + result.ToString("x") + " for the device with MAC Address ";
                for (int i = 0; i < _mac_address.Length; i++)
                {
                    mac += _mac_address[i].ToString("x");
                }
                Diagnostics.Log($"{nameof(BluetoothEnroll)}", Diagnostics.Severity.FAILURE, mac);
                FailurePage failurePage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled)
                {
                    Heading = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text,
                    Description = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text,
                    ErrorCode = result
                };
                // A Secure enrollment type restarts at BTStartApp; every other type goes back to
                // BTPairing.
                if (_model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Secure)
                {
                    failurePage.TryAgainPage = new BTStartApp(_model);
                }
                else
                {
                    failurePage.TryAgainPage = new BTPairing(_model);
                }
                

                _navigator.Navigate(failurePage);
            }
        }

        // Captcha Control events ----------------------

        // Happens when the Captcha Control has an engine error
        private void CaptchaControl_EngineError(int errorCode)
        {
            // Fires only after PtdReady has subscribed this handler.
            FailurePage failurePage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled)
                {
                    Heading = Properties.Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text,
                    Description = Properties.Resources.BTEnrollPhone_CaptchaControl_EngineError_The_enrollment_code_could_not_be_shown_Text,
                    ErrorCode = errorCode
                };

                // Resets the factor's enrollment type to the policy value before going back to
                // BTLanding, so a retry does not carry over the type this attempt used.
                _model.Factor.SecurityEnrollmentType = _model.PolicyEnrollmentType;
                failurePage.TryAgainPage = new BTLanding(_model.Factor, "");
                _navigator.Navigate(failurePage);
        }

        // Happens when the Captcha Control is aborted because user went away
        private void CaptchaControl_Sleep()
        {
            // Same reset as the engine-error path, but the landing page receives the sleep-abort
            // message instead of an empty one.
            _model.Factor.SecurityEnrollmentType = _model.PolicyEnrollmentType;
            _navigator.Navigate(new BTLanding(_model.Factor, Properties.Resources.Operation_Aborted_Sleep));
        }

        // Happens when the call to the Bluetooth engine is aborted
        private void OnAbortCallback()
        {
            // Both confirmers call this when an abort happens, so the code display does not stay
            // on screen.
            CaptchaControl.Visibility = Visibility.Hidden;
        }
    }
}
