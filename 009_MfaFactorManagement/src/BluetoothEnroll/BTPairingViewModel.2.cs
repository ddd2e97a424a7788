/*
 * Drives the Bluetooth step of factor enrollment: it searches for devices, lets the user pick one,
 * pairs it, and then either enrolls it here or navigates on to the next page. Setting Model starts
 * the search, and the selection view calls back into ChangeToPairing, which skips pairing for
 * devices that are already paired. Pairing takes one of two paths. Classic pairing uses a native
 * async pairing object whose authentication callback swaps in code-confirmation sub-views.
 * Bluetooth LE on Windows 10 and later uses a WinRT pairing assembly loaded at runtime. Both paths
 * end in PairingCompleted, and the donepairing flag and show_waiting_timer task are shared between
 * the pairing await and ConfirmCode to time the waiting messages.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.BluetoothEnroll.Pairing;
using JalviNia.FactorManagement.PluginInterface;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Factors;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using CppInterface.BluetoothPairingSync;
using Diagnostics = MfaFactorManagement.Common.Diagnostics;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.BluetoothEnroll
{
    internal class BTPairingViewModel : ViewModelBase
    {
        /// <summary>
        /// Set through Model, whose setter also starts the device search; most methods dereference
        /// it, so it must be assigned before they run.
        /// </summary>
        private BluetoothEnrollmentModel _model;
        private Navigator navigator;
        private PairingBaseViewModel currentSubVM;
        /// <summary>
        /// Native pairing session for the classic path; it is non-null only while InitiatePairing
        /// is awaiting it, and StopBluetoothPairing clears it.
        /// </summary>
        private BluetoothPairingAsync pairing = null;
        /// <summary>
        /// Device currently being paired; the authentication and confirmation callbacks read it
        /// because they receive no device argument.
        /// </summary>
        private BluetoothDevice btdev = null;
        /// <summary>
        /// Set true as soon as PairAsync returns or the WinRT pairing succeeds; ConfirmCode reads
        /// it to tell whether pairing finished without user action on the device.
        /// </summary>
        private bool donepairing = false;
        /// <summary>
        /// InitiatePairing awaits this task before showing the pairing result; ConfirmCode may
        /// replace it with a 2-second delay so its waiting message stays visible.
        /// </summary>
        private Task show_waiting_timer = null;

        /// <summary>
        /// The sub-view shown inside the pairing page; every state change in the flow replaces it
        /// and raises change notification.
        /// </summary>
        public PairingBaseViewModel CurrentSubVM
        {
            get => currentSubVM;
            set
            {
                currentSubVM = value;
                OnPropertyChanged("CurrentSubVM");
            }
        }

        /// <summary>
        /// Assigning also subscribes to NavigationDesired, so navigating away stops any active
        /// native pairing.
        /// </summary>
        public Navigator Navigator
        {
            get => navigator;
            set
            {
                navigator = value;
                navigator.NavigationDesired += Navigator_NavigationDesired;
            }
        }

        /// <summary>
        /// Assigning notifies SkipInstallationStep, which depends on the factor's enrollment type,
        /// and immediately starts the device search, so nothing happens until this is set.
        /// </summary>
        public BluetoothEnrollmentModel Model
        {
            get => _model;
            set
            {
                _model = value;
                OnPropertyChanged("SkipInstallationStep");
                startDeviceSearch();
            }
        }


        /// <summary>
        /// True only for a soft enrollment factor; the setter ignores values, so binding cannot
        /// change it.
        /// </summary>
        public bool SkipInstallationStep
        {
            get => Model != null && Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft;
            set { }
        }


        /// <summary>
        /// Hooks the main window's close so an unfinished native pairing is aborted when the app
        /// closes.
        /// </summary>
        public BTPairingViewModel()
        {
            ((Application.Current as App).MainWindow).Closed += MainWindow_Closed;
        }

        /// <summary>
        /// Async void: results surface only through CurrentSubVM, and failures show a search-failed
        /// view whose retry calls this method again.
        /// </summary>
        public async void startDeviceSearch()
        {
            CurrentSubVM = new SearchingForDevicesViewModel();

            // For a soft factor, an enrolled iPhone that is no longer allowed is unpaired from
            // Windows first; if unpairing fails, the method stops here with the retry view and
            // does not search.
            if (Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft)
            {
                var discovery_api = DiscoveryApi.GetInstance();
                var factor = discovery_api.GetFactor(BluetoothFactor.SecureEngineName);
                var b = await factor.FactorEnrollmentData();
                if (await factor.IsFactorEnrolled() && BluetoothFactor.GetPhoneType(b) == BluetoothFactor.PhoneType.iPhone && !factor.IsFactorAllowed())
                {
                    byte[] bdaddress = BluetoothFactor.GetEnrolledBDAddress(b);
                    if (bdaddress != null)
                    {
                        // The address bytes are logged colon separated, so bytes 0A and 1B appear
                        // as "0A:1B".
                        Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, string.Format("Unpairing device: {0}", BitConverter.ToString(bdaddress).Replace('-', ':')));
                        if (!(await InitiateUnpairingWindows10(bdaddress)))
                        {
                            Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, string.Format("Failed to unpair"));
                            CurrentSubVM = new BluetoothSearchFailedViewModel(startDeviceSearch);
                            return;
                        }
                    }
                }
                factor = null;
                b = null;
            }

            try
            {
            Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, string.Format("Calling device search with engine name {0}", Model.Factor.EngineName));
            // The search runs for the current Windows user's SID and the factor's engine, and the
            // model then narrows the results to devices relevant to this factor.
            using (var search = new GetBluetoothDevices(WindowsIdentity.GetCurrent().User, Model.Factor.EngineName))
            {
                var result = await search.ExecuteAsync();
                System.Threading.Thread.Sleep(1000);
                var q = Model.FilterDevices(search.Devices);
                Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, string.Format("Engine found {0} devices.  {1} are relevant to this factor/deviceType", search.Devices.Count(), q.Count));
                // Either an error code from the search or no relevant devices leads to the retry
                // view; otherwise the selection view receives callbacks for pairing a chosen
                // device or reporting failure.
                if (GALDEZO.MFA.Adapter.ErrorCode.IsErrorCode(result) || q.Count == 0)
                {
                    CurrentSubVM = new BluetoothSearchFailedViewModel(startDeviceSearch);
                }
                else
                {
                    CurrentSubVM = new DeviceSelectionViewModel(Model, q, ChangeToPairing, ChangeToSearchFailed);
                }
            }
            }
            catch (Exception ex)
            {
                Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.FAILURE, "Error during device search: " + ex.Message);
                CurrentSubVM = new BluetoothSearchFailedViewModel(startDeviceSearch);
            }
        }

        /// <summary>
        /// Classic pairing path. Bluetooth LE devices on Windows 10 or later are handed to the
        /// WinRT path instead, which reads the btdev value set just above.
        /// </summary>
        public async void InitiatePairing(BluetoothDevice device)
        {
            btdev = device;
            if (device.device_type == BluetoothDeviceType.BluetoothLE && System.Environment.OSVersion.Version.Major >= 10)
            {
                //
                // You cannot unpair LE devices using Windows 8 API
                //
                Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, "Pairing a Bluetooth LE device on Windows 10 or later. Using WinRT pairing mechanism.");
                InitiatePairingWindows10();
                return;
            }

            Model.Device = device;
            CurrentSubVM = new WaitDuringPairingViewModel(Model.Device);
            try
            {
                donepairing = false;
                // An already completed task, so the later await returns at once unless ConfirmCode
                // swaps in a longer delay.
                show_waiting_timer = Task.Delay(0);
                // The constructor takes the callback invoked when the device asks for
                // authentication, which is what shows the code views.
                pairing = new BluetoothPairingAsync(AuthenticateBluetoothDevice);

                // A nonzero result is a Windows error code passed to the failure view, whose retry
                // re-runs this method for the same device.
                uint overallresult = await pairing.PairAsync(device);
                donepairing = true;

                // Waiting here keeps ConfirmCode's waiting-for-success view on screen for its full
                // 2-second delay before the result replaces it.
                if(show_waiting_timer != null)
                {
                    await show_waiting_timer;
                }
                if (overallresult != 0)
                {
                    StopBluetoothPairing();

                    CurrentSubVM = BluetoothPairFailedViewModel.WindowsError(device, overallresult, () => InitiatePairing(device), startDeviceSearch);
                    return;
                }
                PairingCompleted(device);
                return;
            }
            catch (Exception e)
            {
                StopBluetoothPairing();
                CurrentSubVM = BluetoothPairFailedViewModel.Unexpected(device, () => InitiatePairing(device), startDeviceSearch);
                return;
            }
            finally
            {
                // Runs on every exit, so the native session is aborted and disposed after success
                // as well.
                StopBluetoothPairing();
            }
        }

        /// <summary>
        /// Numeric comparison shows the code for the user to compare, and passkey shows it as six
        /// digits. Any other method is refused, and pairing ends with a wrong-authentication view.
        /// </summary>
        private void AuthenticateBluetoothDevice(PairingData data)
        {
            if (data.Method == Method.BT_CLASSIC_NUMERIC_COMPARISON)
            {
                Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, string.Format("BTClassic Numeric Comparison Pairing method with code: {0}", data.Code));
                CurrentSubVM = new PairingNumberViewModel(btdev, data.Code, ConfirmCode);
                return;
            }
            if (data.Method == Method.BT_CLASSIC_PASSKEY)
            {
                Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, string.Format("BTClassic Passkey Pairing method with code: {0}", data.Code));
                // Zero-padded to six digits, so a code of 1234 is shown as "001234".
                CurrentSubVM = new PairingPasskeyViewModel(btdev, string.Format("{0,0:000000}", data.Code), ConfirmCode);
                return;
            }

            Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, string.Format("Unknown Pairing method with code: {0}", data.Code));
            pairing.SendAuthenticationResponseAsync(false);
            CurrentSubVM = BluetoothPairFailedViewModel.WrongAuth(btdev, () => InitiatePairing(btdev), startDeviceSearch);
        }

        /// <summary>
        /// WinRT path: it finds the device by address and then pairs it, calling
        /// Win10Pairing_DisplayPin if a PIN must be entered on the device. A missing device, a
        /// non-success result or an exception all end in the same failure view, whose retry
        /// restarts this path.
        /// </summary>
        public async void InitiatePairingWindows10()
        {
            try
            {
                Model.Device = btdev;
                CurrentSubVM = new WaitDuringPairingViewModel(btdev);

                donepairing = false;
                IBluetoothPairing pairing_api = Win10Pairing_LoadDll();
                BluetoothPairingDevice pairing_dev = await pairing_api.SearchForDevice(btdev.mac_address, false);
                if (pairing_dev == null)
                {
                    Win10Pairing_Failure();
                    return;
                }

                var result = await pairing_api.PairDevice(pairing_dev, Win10Pairing_DisplayPin);
                if (result != BluetoothRequestResult.SUCCESS)
                {
                    Win10Pairing_Failure();
                }
                else
                {
                    Win10Pairing_Success();
                }
                return;
            }
            catch (System.Exception e)
            {
                Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.FAILURE, "Error initiating pairing: " + e.Message);
                Win10Pairing_Failure();
                return;
            }
        }

        /// <summary>
        /// Returns true when the device ends up unpaired or cannot be found, so the caller proceeds
        /// to the search. Returns false when the device is still found after a failed unpair, or
        /// when any exception occurs.
        /// </summary>
        public async Task<bool> InitiateUnpairingWindows10(byte[] bdaddress)
        {
            try
            {
                IBluetoothPairing unpairing_api = Win10Pairing_LoadDll();
                BluetoothPairingDevice unpairing_dev = await unpairing_api.SearchForDevice(bdaddress, true);
                if(unpairing_dev == null)
                {
                    return true; // device not found. Proceed to pairing
                }
                var result = await unpairing_api.UnpairDevice(unpairing_dev);
                // The 3-second wait comes before the result is checked; after a failed unpair, a
                // second search that no longer finds the device still counts as success.
                await Task.Delay(3000);
                if (result != BluetoothRequestResult.SUCCESS)
                {
                    unpairing_dev = await unpairing_api.SearchForDevice(bdaddress, true);
                    if (unpairing_dev == null)
                    {
                        return true; // device not found. Proceed to pairing
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true; // success
                }
            }
            catch (System.Exception e)
            {
                Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.FAILURE, "Error during unpairing: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads the WinRT pairing assembly from the directory of the running assembly and creates
        /// its pairing type through reflection. The type must implement IBluetoothPairing or the
        /// cast throws, which the callers' catch blocks turn into failure results.
        /// </summary>
        private IBluetoothPairing Win10Pairing_LoadDll()
        {
            string getter_dll_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\IAFMBluetoothPairingWinRT.dll";
            Assembly getter = Assembly.LoadFrom(getter_dll_path);
            Type t = getter.GetType("JalviNia.BluetoothPairingWinRT.BluetoothPairing");
            return (IBluetoothPairing)Activator.CreateInstance(t);
        }

        /// <summary>
        /// Shared failure view for the WinRT path; its retry re-runs InitiatePairingWindows10 with
        /// the same btdev.
        /// </summary>
        private void Win10Pairing_Failure()
        {
            Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, "Pairing failed");
            CurrentSubVM = BluetoothPairFailedViewModel.Unexpected
                (btdev, () => InitiatePairingWindows10(), startDeviceSearch);
        }

        /// <summary>
        /// Called by the WinRT pairing with the PIN to enter on the device; confirming only changes
        /// the view, because this path sends no response back.
        /// </summary>
        private void Win10Pairing_DisplayPin(string pin)
        {
            Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, "Displaying a PIN for the user to enter on the device");
            CurrentSubVM = new PairingPasskeyViewModel(btdev, pin, ConfirmCodeWin10);
        }

        /// <summary>
        /// Marks pairing done and joins the same completion step as the classic path.
        /// </summary>
        private void Win10Pairing_Success()
        {
            Diagnostics.Log("BTPairing", Common.Diagnostics.Severity.INFO, "Pairing successful");
            donepairing = true;
            PairingCompleted(btdev);
        }

        /// <summary>
        /// A result of zero means enrolled: the method raises the external event and goes to the
        /// success page. Any other value is logged as hex with the device address, and a failure
        /// page is shown whose retry opens a fresh pairing page for the same model.
        /// </summary>
        private void EvaluateResult(int result)
        {
            if (result == 0)
            {
                ExternalEvents.SignalFactorEnrolled();
                Diagnostics.Log("BluetoothEnroll", Common.Diagnostics.Severity.INFO, "The Device Successfully enrolled! Send an Event to the Monitor!");
                navigator.Navigate(new BTSuccessEnrollment());
            }
            else
            {
                // Each address byte is written in hex without padding or separators, so bytes 0A
                // and 01 appear as "a1".
                string dev_address = "Bluetooth enrollment failed with error " + result.ToString("x") + " for the device with MAC Address ";
                for (int i = 0; i < Model.Device.mac_address.Length; i++)
                {
                    dev_address += Model.Device.mac_address[i].ToString("x");
                }
                Diagnostics.Log("BluetoothEnroll", Common.Diagnostics.Severity.FAILURE, dev_address);
                var failpage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
                failpage.Heading = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text;
                failpage.Description = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text;
                failpage.ErrorCode = result;
                failpage.TryAgainPage = new BTPairing(Model);
                navigator.Navigate(failpage);
            }
        }

        /// <summary>
        /// Enrolls the paired device for a soft factor using the user's SID, the engine, the
        /// address and the device type, then passes the integer result to EvaluateResult. Engine
        /// errors carry their own error code to the failure page, while other exceptions show the
        /// page without one.
        /// </summary>
        public async Task StartSoftBtEnrollment()
        {
            CurrentSubVM = new WaitDuringPairingViewModel(Model.Device, Resources.FaceEnrollment_EngineEnrollment_PerformingEnrollment_Content);
            Diagnostics.Log("BluetoothEnroll", Common.Diagnostics.Severity.INFO, "Enrolling device \"" + Model.Device.name + "\" with mac address \"" + BitConverter.ToString(Model.Device.mac_address).Replace('-', ':') + "\"");
            try
            {
                using (var enrollDevice = new EnrollBluetoothFactor(WindowsIdentity.GetCurrent().User,
                                                                    Model.Factor.EngineName,
                                                                    Model.Device.mac_address,
                                                                    Model.Device.device_type))
                {
                    int result = await enrollDevice.ExecuteAsync();
                    EvaluateResult(result);
                }
                return;
            }
            catch (EngineError e)
            {
                Diagnostics.Log("BluetoothEnroll", Common.Diagnostics.Severity.FAILURE, string.Format("Engine error: \"{0}\" with error code \"{1}\"", e.Message, e.ErrorCode));
                var failpage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
                failpage.Heading = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text;
                failpage.Description = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text;
                failpage.ErrorCode = e.ErrorCode;
                failpage.TryAgainPage = new BTPairing(Model);
                navigator.Navigate(failpage);
                return;
            }
            catch (Exception e)
            {
                Diagnostics.Log("BluetoothEnroll", Common.Diagnostics.Severity.FAILURE, e.Message);
                var failpage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
                failpage.Heading = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text;
                failpage.Description = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text;
                failpage.TryAgainPage = new BTPairing(Model);
                navigator.Navigate(failpage);
                return;
            }
        }

        /// <summary>
        /// Soft factors are enrolled in place; other factors continue to the app-start page with
        /// the model.
        /// </summary>
        private void NavigateToNextStepAfterPaired(BluetoothDevice device)
        {
            Model.Device = device;
            if (Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft)
            {
                StartSoftBtEnrollment();
            }
            else
            {
                navigator.Navigate(new BTStartApp(this.Model));
            }
        }

        /// <summary>
        /// Shows the paired view for 2 seconds before moving on to enrollment or the next page.
        /// </summary>
        public async void PairingCompleted(BluetoothDevice device)
        {
            CurrentSubVM = new DevicePairedViewModel(device);
            await Task.Delay(2000);
            NavigateToNextStepAfterPaired(device);
        }



        /// <summary>
        /// Sends the user's answer to the native pairing. After a confirmation, a pairing still
        /// unfinished after 400 ms is taken to need action on the device, so a waiting view and a
        /// 2-second minimum display timer are set up. Success is then reported through
        /// InitiatePairing's await, not here.
        /// </summary>
        public async void ConfirmCode(bool confirmed)
        {
            var confirmtask = pairing.SendAuthenticationResponseAsync(confirmed);
            if (confirmed)
            {
                //
                // Wait a short bit to verify that the pairing completes quickly, since that means that there was no User Interaction on the device
                // to complete the pairing.
                //
                await Task.Delay(400);
                if (!donepairing)
                {
                    //
                    // User presence is required.
                    //  Once the timer expires, we will show a "Waiting For Success" message.
                    //
                    show_waiting_timer = Task.Delay(2000);
                    CurrentSubVM = new WaitingForSuccessViewModel(btdev);
                }

                await confirmtask;
                //
                // PairingCompleted()   -- the pairing will call PairingCompleted once it has successfully paired.
                // 
            }
            else
            {
                CurrentSubVM = BluetoothPairFailedViewModel.CodeWrong(btdev, () => InitiatePairing(btdev), startDeviceSearch);
            }
        }

        /// <summary>
        /// Only updates the view; the WinRT pairing keeps running and reports its result through
        /// InitiatePairingWindows10.
        /// </summary>
        public void ConfirmCodeWin10(bool confirmed)
        {
            if (confirmed)
            {
                CurrentSubVM = new WaitingForSuccessViewModel(btdev);
            }
            else
            {
                CurrentSubVM = BluetoothPairFailedViewModel.CodeWrong
                    (btdev, () => InitiatePairing(btdev), startDeviceSearch);
            }
        }

        /// <summary>
        /// Callback from the device selection view: devices that are already paired skip straight
        /// to the next step.
        /// </summary>
        private void ChangeToPairing(BluetoothDevice dev)
        {
            if (dev.is_paired)
            {
                NavigateToNextStepAfterPaired(dev);
            }
            else
            {
                InitiatePairing(dev);
            }
        }

        private void ChangeToSearchFailed()
        {
            CurrentSubVM = new BluetoothSearchFailedViewModel(startDeviceSearch);
        }

        /// <summary>
        /// Leaving the page through the navigator stops any native pairing still running.
        /// </summary>
        private void Navigator_NavigationDesired()
        {
            StopBluetoothPairing();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            StopBluetoothPairing();
        }

        /// <summary>
        /// Aborts and disposes the native session and clears the field, so later calls from catch,
        /// finally, navigation or window close do nothing.
        /// </summary>
        public void StopBluetoothPairing()
        {
            if (pairing != null)
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.DEBUG, "Stopping Bluetooth pairing");
                pairing.Abort();
                pairing.Dispose();
                pairing = null;
            }
        }

        /// <summary>
        /// Delegate types whose signatures match the callbacks this class hands to its sub-views,
        /// such as ChangeToPairing and ConfirmCode.
        /// </summary>
        public delegate void ReturnToSearchingDelegate();
        public delegate void ChangeToPairingDelegate(BluetoothDevice dev);
        public delegate void ChangeToSearchFailedDelegate();
        public delegate void ConfirmCodeDelegate(bool confirmed);
        public delegate void ReturnToPairingDelegate();
    }
}
