/*
 * Runs the Bluetooth step of factor enrollment: it searches for devices, lets the user pick one,
 * pairs it, and then either enrolls it in place or moves to the next page. Assigning Model starts
 * startDeviceSearch, which swaps CurrentSubVM among searching, selection and failure pages;
 * picking a device calls ChangeToPairing, which pairs through the native async pairing object
 * below Windows major version 10, or through a WinRT pairing implementation loaded by reflection
 * from version 10 on. PIN and number pages feed the user's answer back into the pairing, and
 * success goes through PairingCompleted to soft enrollment or the BTStartApp page. The native
 * pairing object is shared state, torn down by StopBluetoothPairing on navigation, window close
 * and the end of each native attempt.
 */
using CppInterface;
using static CppInterface.BluetoothPairingSync;
using JalviNia.FactorManagement.PluginInterface;
using GALDEZO.MFA.Adapter;
using Microsoft.Win32;
using MfaFactorManagement.BluetoothEnroll.Pairing;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace MfaFactorManagement.BluetoothEnroll
{
    class BTPairingViewModel : ViewModelBase
    {
        public delegate void ConfirmCodeDelegate(bool confirmed);
        public delegate void ReturnToPairingDelegate();
        public delegate void ChangeToPairingDelegate(BluetoothDevice dev);
        public delegate void ReturnToSearchingDelegate();
        public delegate void ChangeToSearchFailedDelegate();

        /// <summary>
        /// The inner page currently shown; every state change assigns it through CurrentSubVM so
        /// the view is notified.
        /// </summary>
        private PairingBaseViewModel currentSubVM;
        private BluetoothEnrollmentModel _model;
        private Common.Navigator navigator;

        /// <summary>
        /// Set only on the native path below version 10; AuthenticateBluetoothDevice and
        /// ConfirmCode use it, and StopBluetoothPairing aborts, disposes and clears it.
        /// </summary>
        private BluetoothPairingAsync pairing;
        /// <summary>
        /// Device being paired; ProtocolId, the PIN callbacks and the retry lambdas all read it, so
        /// InitiatePairing sets it before anything else.
        /// </summary>
        private BluetoothDevice btdev;
        /// <summary>
        /// Becomes true when pairing returns; ConfirmCode checks it 400 ms after the user confirms
        /// to decide whether to show the waiting page.
        /// </summary>
        private bool donepairing = false;
        /// <summary>
        /// Delay task that ConfirmCode may replace with a 2-second delay; InitiatePairing awaits it
        /// after pairing returns so the waiting page is not cut short.
        /// </summary>
        private Task show_waiting_timer = null;
        #region IAFMv2.0
        /// Update BTPairingViewModel() constructor to subscribe to MainWindow.Closed event for closing browser
        public BTPairingViewModel()
        {
            ((App)Application.Current).MainWindow.Closed += MainWindow_Closed;
        }
        #endregion IAFMv2.0

        public PairingBaseViewModel CurrentSubVM
        {
            get { return currentSubVM; }
            set
            {
                currentSubVM = value;
                // Raised by name so the bound view swaps to the new inner page.
                OnPropertyChanged("CurrentSubVM");
            }
        }

        public Common.Navigator Navigator
        {
            get { return navigator; }
            set
            {
                navigator = value;
                // Any navigation away stops an in-flight native pairing.
                navigator.NavigationDesired += Navigator_NavigationDesired;
            }
        }

        public BluetoothEnrollmentModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                // SkipInstallationStep is derived from Model, so it is re-announced here.
                OnPropertyChanged("SkipInstallationStep");
                // The search starts as soon as the model is assigned, so Model must be non-null,
                // with Factor set, when assigned.
                startDeviceSearch();
            }
        }

        public bool SkipInstallationStep
        {
            get
            {
                // True only for soft enrollment; the empty setter discards any value written.
                return Model != null && Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft;
            }
            set { }
        }

        string ProtocolId
        {
            get
            {
                // iPhone devices pair over the BLE protocol id; every other device type uses the
                // classic id. Requires btdev to be set.
                return btdev.device_type == BluetoothDeviceType.iPhone ? ProtocolIds.BleProtocolId : ProtocolIds.ClassicProtocolId;
            }
        }

        /// <summary>
        /// Starts at 2 and becomes 3 when soft enrollment begins after pairing.
        /// </summary>
        public int StepNumber { get; set; } = 2;

        /// <summary>
        /// Shows the searching page, optionally clears a stale pairing, asks the engine for
        /// devices, then shows either the selection page or a failure page whose retry calls this
        /// method again.
        /// </summary>
        async public void startDeviceSearch()
        {
            CurrentSubVM = new SearchingForDevicesViewModel();
            // For soft enrollment with an iPhone already enrolled and the factor not allowed, the
            // old bond is removed first.
            if (Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft)
            {
                DiscoveryApi api = DiscoveryApi.GetInstance();
                var factor = api.GetFactor(BluetoothFactor.SecureEngineName);
                FactorEnrollmentData data = await factor.FactorEnrollmentData();
                bool enrolled = await factor.IsFactorEnrolled();
                if (enrolled && BluetoothFactor.GetPhoneType(data) == BluetoothFactor.PhoneType.iPhone && !factor.IsFactorAllowed())
                {
                    // Unpairing previous bonded connection to the device to avoid encryption key error
                    byte[] bdaddress = BluetoothFactor.GetEnrolledBDAddress(data);
                    // Without an enrolled address there is nothing to unpair, so the search goes
                    // ahead.
                    if (bdaddress != null)
                    {
                        Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Unpairing device: {BitConverter.ToString(bdaddress)}");

                        // Use WinRT DeviceInfo.Unpair mechanism
                        bool success = await InitiateUnpairingWindows10(bdaddress);
                        if (!success)
                        {
                            Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Failed to unpair");
                            // Unpairing failure stops here; the search is not attempted.
                            CurrentSubVM = new BluetoothSearchFailedViewModel(startDeviceSearch);
                            // Prevent the rest of the function from executing
                            return;
                        }
                    }
                }
            }
            try
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Calling device search with engine name {Model.Factor.EngineName}");
                // Runs under the current Windows user's SID for this factor's engine; the action
                // is disposed when the block ends.
                using (GetBluetoothDevices action = new GetBluetoothDevices(WindowsIdentity.GetCurrent().User, Model.Factor.EngineName))
                {
                    int result = await action.ExecuteAsync();

                    // Waits one second after the engine returns before reading and filtering its
                    // device list.
                    System.Threading.Thread.Sleep(1000); // Wait for some time to discover the BLE device and presence state to initialize.
                    List<BluetoothDevice> devices = Model.FilterDevices(action.Devices);

                    Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Engine found {action.Devices.Count()} devices.  {devices.Count()} are relevant to this factor/deviceType");
                    // An engine error code or zero relevant devices both lead to the same
                    // retryable failure page, even if the engine found devices of other kinds.
                    if (ErrorCode.IsErrorCode(result) || devices.Count == 0)
                    {
                        CurrentSubVM = new BluetoothSearchFailedViewModel(startDeviceSearch);
                    }
                    else
                    {
                        // The selection page reports a chosen device through ChangeToPairing and a
                        // failure through ChangeToSearchFailed.
                        CurrentSubVM = new DeviceSelectionViewModel(Model, devices, ChangeToPairing, ChangeToSearchFailed);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the engine search also ends on the retryable failure page.
                Diagnostics.Log("BTPairing", Diagnostics.Severity.FAILURE, "Error during device search: " + ex.Message);
                CurrentSubVM = new BluetoothSearchFailedViewModel(startDeviceSearch);
            }
        }

        /// <summary>
        /// Entry point for pairing a chosen device; the OS major version picks the mechanism.
        /// </summary>
        public async void InitiatePairing(BluetoothDevice device)
        {
            btdev = device;

            // If the version is Windows 8.1, we use the native CppInterface dll to do pairing (the original mechanism)
            // If the version is Windows 10, we use a WinRT NuGet package (DevicePairing) to do pairing, as per https://msdn.microsoft.com/library/windows/apps/mt206937.aspx
            if (Environment.OSVersion.Version.Major >= 10)
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, "Pairing a Bluetooth LE device on Windows 10 or later. Using WinRT pairing mechanism.");
                // The WinRT path reads btdev, which was set just above.
                InitiatePairingWindows10();
                return;
            }

            Model.Device = device;
            CurrentSubVM = new WaitDuringPairingViewModel(Model.Device);

            try
            {
                // Reset per attempt; the completed Task.Delay(0) makes the later await return at
                // once unless ConfirmCode replaces it.
                donepairing = false;
                show_waiting_timer = Task.Delay(0);  // dummy wait to avoid a check for null later.  This method replaces display_waiting_timer, which calls pairing.PairAsync and later replaces this variable

                // AuthenticateBluetoothDevice receives the pairing challenge while PairAsync is
                // pending.
                pairing = new BluetoothPairingAsync(AuthenticateBluetoothDevice);
                uint overallresult = await pairing.PairAsync(device);
                donepairing = true;
                // Example: user confirms at 0 s, pairing still running at 0.4 s, so ConfirmCode
                // sets a delay ending at 2.4 s; pairing returns at 0.5 s, and the result page
                // waits until 2.4 s. Had pairing returned at 0.3 s, no waiting page would appear
                // and this await returns at once.
                if (show_waiting_timer != null)
                    await show_waiting_timer;

                // Zero is success; any other value goes to a failure page carrying that code, with
                // retry and search-again callbacks.
                if (overallresult == 0)
                {
                    PairingCompleted(device);
                }
                else
                {
                    StopBluetoothPairing();
                    CurrentSubVM = BluetoothPairFailedViewModel.WindowsError(device, overallresult, () => InitiatePairing(device), startDeviceSearch);
                }
            }
            catch (Exception /*ex*/)
            {
                // Any exception ends on the unexpected-failure page with the same retry and
                // search-again choices.
                StopBluetoothPairing();
                CurrentSubVM = BluetoothPairFailedViewModel.Unexpected(device,
                    () => InitiatePairing(device), startDeviceSearch);
            }
            //Put code here so that all error paths lead here.
            //But do not apply to the returns because the user is supposed to be able to return.
            //In other words, those returns will return to the same page in this function.
            StopBluetoothPairing();
        }

        /// <summary>
        /// Native pairing callback: chooses the page for the challenge method, and that page's
        /// answer returns through ConfirmCode.
        /// </summary>
        void AuthenticateBluetoothDevice(PairingData data)
        {
            if (data.Method == Method.NumericComparison)
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"BTClassic Numeric Comparison Pairing method with code: {data.Code}");

                // Numeric comparison shows the code for the user to compare with the device.
                CurrentSubVM = new PairingNumberViewModel(btdev, data.Code, ConfirmCode);
            }
            else if (data.Method == Method.Passkey)
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"BTClassic Passkey Pairing method with code: {data.Code}");

                // The code is zero-padded to six digits, e.g. 4821 becomes "004821".
                CurrentSubVM = new PairingPasskeyViewModel(btdev, $"{data.Code:000000}", ConfirmCode);   //6-digit passkey will be sent to engine as just a string
            }
            else
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Unknown Pairing method with code: {data.Code}");

                // Unknown methods are rejected at once and the wrong-authentication page is shown.
                pairing.SendAuthenticationResponseAsync(false);
                CurrentSubVM = BluetoothPairFailedViewModel.WrongAuth(btdev, () => InitiatePairing(btdev), startDeviceSearch);
            }
        }

        /// <summary>
        /// WinRT callback for a PIN the user must type on the device; the pairing receives the
        /// page's PinConfirmationTask as its answer, and ConfirmCodeWin10 only changes the page.
        /// </summary>
        Task<bool> Win10Pairing_DisplayPin(string pin)
        {
            Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Displaying a PIN for the user to enter on the device");

            PairingPasskeyViewModel pairingPasskeyViewModel = new PairingPasskeyViewModel(btdev, pin, ConfirmCodeWin10);
            CurrentSubVM = pairingPasskeyViewModel;

            return pairingPasskeyViewModel.PinConfirmationTask;
        }

        Task<bool> Win10Pairing_ConfirmPinMatch(string pin)
        {
            Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Displaying a PIN for the user to confirm match on the device");

            // A PIN that does not parse leaves val at 0, e.g. "123456" shows 123456 but "12a"
            // shows 0.
            UInt64 val = 0;
            UInt64.TryParse(pin, out val);
            PairingNumberViewModel pairingNumberViewModel = new PairingNumberViewModel(btdev, val, ConfirmCodeWin10);
            CurrentSubVM = pairingNumberViewModel;

            return pairingNumberViewModel.PinConfirmationTask;
        }

        /// <summary>
        /// Pairing path for version 10 and later; it never sets the native pairing field, so
        /// StopBluetoothPairing has nothing to release here.
        /// </summary>
        public async void InitiatePairingWindows10()
        {
            try
            {
                Model.Device = btdev;
                CurrentSubVM = new WaitDuringPairingViewModel(btdev);
                donepairing = false;

                IBluetoothPairing win10Pairing = Win10Pairing_LoadDll();
                // Looks the device up by its MAC and the protocol id chosen by ProtocolId; a
                // device not found ends on the failure page.
                BluetoothPairingDevice device = await win10Pairing.SearchForDevice(btdev.mac_address, ProtocolId, false);

                if (device == null)
                {
                    Win10Pairing_Failure();
                    return;
                }

                //PIN Handling
                PinHandlers pinHandlers = new PinHandlers()
                {
                    DisplayPin = Win10Pairing_DisplayPin,
                    ConfirmPinMatch = Win10Pairing_ConfirmPinMatch
                };

                //PAIR ACTION
                BluetoothRequestResult result = await win10Pairing.PairDevice(device, pinHandlers);

                if (result == BluetoothRequestResult.OK)
                {
                    // Give some time for BLE operations to complete. Avoids fail active if GetDeviceToken() call is instant.
                    if (btdev.device_type == BluetoothDeviceType.Android)  // Included this as a workaround to avoid random OS errors observed for Android BLE devices.
                        await Task.Delay(10000);
                    Win10Pairing_Success();
                }
                else
                    Win10Pairing_Failure();
            }
            catch (Exception ex)
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.FAILURE, $"Error initiating pairing: " + ex.Message);
                // Exceptions, including a failed load of the pairing implementation, also end on
                // the failure page.
                Win10Pairing_Failure();
            }
        }

        /// <summary>
        /// Removes an existing OS bond for the address and reports whether the device is now
        /// absent; startDeviceSearch treats false as a search failure.
        /// </summary>
        public async Task<bool> InitiateUnpairingWindows10(byte[] bdaddress)
        {
            try
            {
                IBluetoothPairing win10unpairing = Win10Pairing_LoadDll();
                // Always the BLE id, since only iPhone bonds reach this method.
                string protocolUUID = ProtocolIds.BleProtocolId;
                BluetoothPairingDevice device = await win10unpairing.SearchForDevice(bdaddress, protocolUUID, true);

                // Not found counts as already unpaired.
                if (device == null)
                    return true; // Device already unpaired or external unpairing mechanisms were used.

                BluetoothRequestResult result = await win10unpairing.UnpairDevice(device);

                // Waits three seconds so a following search does not still see the device.
                await Task.Delay(3000); // Give the device the time to complete its unpairing actions. Avoids false positives if search is initiated right after the unpairing
                if (result != BluetoothRequestResult.OK)
                {
                    // To double check, we will re-scan the device. This observation is made on Windows 10 builds w/o the build fix
                    device = await win10unpairing.SearchForDevice(bdaddress, protocolUUID, true);

                    if (device == null)
                        return true;

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.FAILURE, $"Error during unpairing: " + ex.Message);
            }
            // Exceptions are logged and reported as failure.
            return false; // Intentionally graceful with any errors. User will never know about this, its only to clear OS cruft.
        }

        /// <summary>
        /// Loads the WinRT pairing assembly from the directory of the executing assembly and
        /// creates its BluetoothPairing type through the parameterless constructor; a missing file
        /// or type makes this throw, and both callers catch that.
        /// </summary>
        IBluetoothPairing Win10Pairing_LoadDll()
        {
            Assembly assemblyCsharpDll = Assembly.LoadFrom(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\IAFMBluetoothPairingWinRT.dll");
            Type testType = assemblyCsharpDll.GetType("JalviNia.BluetoothPairingWinRT.BluetoothPairing");
            IBluetoothPairing win10PairingDll = (IBluetoothPairing)Activator.CreateInstance(testType);
            return win10PairingDll;
        }

        void Win10Pairing_Failure()
        {
            Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Pairing failed");

            // Retry reruns the WinRT path with the same btdev; the other choice restarts the
            // search.
            CurrentSubVM = BluetoothPairFailedViewModel.Unexpected(btdev,
                () => InitiatePairingWindows10(), startDeviceSearch);
        }

        void Win10Pairing_Success()
        {
            Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Pairing successful");

            // Marks pairing done before showing the paired page and moving on.
            donepairing = true;
            PairingCompleted(btdev);
        }

        /// <summary>
        /// Turns an engine enrollment result into navigation: zero signals the enrolled event and
        /// shows the success page, anything else the failure page.
        /// </summary>
        void EvaluateResult(int result)
        {
            if (result == 0)
            {
                ExternalEvents.SignalFactorEnrolled();
                Diagnostics.Log("BluetoothEnroll", Diagnostics.Severity.INFO, "The Device Successfully enrolled! Send an Event to the Monitor!");
                navigator.Navigate(new BTSuccessEnrollment());
            }
            else
            {
                // Formatted in hex, e.g. -1 becomes "ffffffff".
                String LogEntry = "Bluetooth enrollment failed with error " + result.ToString("x") + " for the device with MAC Address ";

                // Each MAC byte is appended in hex without padding or separators, e.g. 0A,1B
                // becomes "a1b".
                for (int i = 0; i < Model.Device.mac_address.Length; i++)
                {
                    LogEntry += Model.Device.mac_address[i].ToString("x");
                }
                Diagnostics.Log("BluetoothEnroll", Diagnostics.Severity.FAILURE, LogEntry);

                FailurePage fail = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
                fail.Heading = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text; //"Bluetooth Proximity Credential Enrollment Failed";
                fail.Description = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text; //"The Bluetooth proximity credential enrollment process failed."
                fail.ErrorCode = result;  //BT SYNC and BT SYNC GENERIC errors are seen at this call, but BT SYNC GENERIC is coded as -1.
                // Try again reopens pairing with the same model.
                fail.TryAgainPage = new BTPairing(Model);
                navigator.Navigate(fail);
            }
        }

        /// <summary>
        /// Soft enrollment runs in place after pairing; the engine enrolls the device's MAC and
        /// type for the current user, and every exception is handled here by a failure page.
        /// </summary>
        public async Task StartSoftBtEnrollment()
        {
            CurrentSubVM = new WaitDuringPairingViewModel(Model.Device,
                Resources.FaceEnrollment_EngineEnrollment_PerformingEnrollment_Content);
            Diagnostics.Log("BluetoothEnroll", Diagnostics.Severity.INFO,
                "Enrolling device \"" + Model.Device.name + "\" with mac address \"" +
                BitConverter.ToString(Model.Device.mac_address).Replace('-', ':') + "\"");
            try
            {
                using (EnrollBluetoothFactor enrollment = new EnrollBluetoothFactor(WindowsIdentity.GetCurrent().User, Model.Factor.EngineName, Model.Device.mac_address, Model.Device.device_type))
                {
                    int result = await enrollment.ExecuteAsync();
                    EvaluateResult(result);
                }
            }
            catch (EngineError ex)
            {
                Diagnostics.Log("BluetoothEnroll", Diagnostics.Severity.FAILURE, "Engine error: \"" + ex.Message + "\" with error code \"" + ex.ErrorCode + "\"");
                FailurePage fail = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
                fail.Heading = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text; //"Bluetooth Proximity Credential Enrollment Failed";
                fail.Description = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text; //"The Bluetooth proximity credential enrollment process failed."
                // EngineError keeps its own code on the failure page; the general catch below
                // shows no code.
                fail.ErrorCode = ex.ErrorCode;  //unsure if this will occur
                fail.TryAgainPage = new BTPairing(Model);
                navigator.Navigate(fail);
            }
            catch (Exception ex)
            {
                Diagnostics.Log("BluetoothEnroll", Diagnostics.Severity.FAILURE, ex.Message);
                FailurePage fail = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
                fail.Heading = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_Heading_Text; //"Bluetooth Proximity Credential Enrollment Failed";
                fail.Description = Resources.BTEnrollPhone_PtdReady_Bluetooth_Proximity_enrollment_failed_Warning_Text; //"The Bluetooth proximity credential enrollment process failed."
                fail.TryAgainPage = new BTPairing(Model);
                navigator.Navigate(fail);
            }
        }

        /// <summary>
        /// Stores the paired device, then soft enrollment continues on this page at step 3, while
        /// other enrollment types move to the BTStartApp page with the model.
        /// </summary>
        void NavigateToNextStepAfterPaired(BluetoothDevice device)
        {
            Diagnostics.Log("BTPairing", Diagnostics.Severity.DEBUG, "Navigating to the next step");
            Model.Device = device;
            if (Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft)
            {
                StepNumber = 3;
                OnPropertyChanged("StepNumber");
                // Not awaited; StartSoftBtEnrollment handles its own failures.
                StartSoftBtEnrollment();
            }
            else
            {
                navigator.Navigate(new BTStartApp(Model));
            }
        }

        async public void PairingCompleted(BluetoothDevice device)
        {
            CurrentSubVM = new DevicePairedViewModel(device);
            // The paired page stays for two seconds before moving on.
            await Task.Delay(2000);
            NavigateToNextStepAfterPaired(device);
        }

        /// <summary>
        /// Sends the user's answer to the native pairing; a rejection shows the wrong-code page,
        /// whose retry restarts pairing for btdev.
        /// </summary>
        async public void ConfirmCode(bool confirmed)
        {
            Task confirmtask = pairing.SendAuthenticationResponseAsync(confirmed);
            if (confirmed)
            {
                // 400 ms lets a pairing that finishes quickly set donepairing, so the waiting page
                // is skipped.
                await Task.Delay(400); // give enough time for windows to reveal that it is already paired.
                if (donepairing == false)
                {
                    //show_waiting_timer is named poorly.  It is assigned the return of Task.Delay
                    show_waiting_timer = Task.Delay(2000); // Display the please wait page if windows takes more than 2 seconds to Pair.
                    CurrentSubVM = new WaitingForSuccessViewModel(btdev);
                }

                // Completes only after the native pairing has handled the response.
                await confirmtask; // the below code happens only after pairing is completed.
            }
            else
            {
                CurrentSubVM = BluetoothPairFailedViewModel.CodeWrong(btdev,
                    () => InitiatePairing(btdev), startDeviceSearch);
            }
        }

        /// <summary>
        /// WinRT counterpart of ConfirmCode: it only changes the page, since the answer reaches the
        /// pairing through PinConfirmationTask.
        /// </summary>
        public void ConfirmCodeWin10(bool confirmed)
        {
            if (confirmed)
            {
                CurrentSubVM = new WaitingForSuccessViewModel(btdev);
            }
            else
            {
                CurrentSubVM = BluetoothPairFailedViewModel.CodeWrong(btdev,
                    () => InitiatePairing(btdev), startDeviceSearch);
            }
        }

        /// <summary>
        /// Selection callback: an already-paired device skips pairing and goes straight to the next
        /// step.
        /// </summary>
        void ChangeToPairing(BluetoothDevice dev)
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

        void ChangeToSearchFailed()
        {
            // The failure page's retry restarts the whole search.
            CurrentSubVM = new BluetoothSearchFailedViewModel(startDeviceSearch);
        }

        void Navigator_NavigationDesired()
        {
            StopBluetoothPairing();
        }

        private void MainWindow_Closed(object sender, System.EventArgs e)
        {
            StopBluetoothPairing();
        }

        /// <summary>
        /// Repeat calls do nothing once the field is cleared, so navigation, window close and the
        /// end of InitiatePairing can all call it.
        /// </summary>
        public void StopBluetoothPairing()
        {
            if (pairing != null)
            {
                Diagnostics.Log("BTPairing", Diagnostics.Severity.DEBUG, "Stopping Bluetooth pairing");

                // Best effort - Only consumer of pairing variable is this function, let GC have it when done.
                pairing.Abort();
                pairing.Dispose();
                pairing = null;
            }
        }
    }
}
