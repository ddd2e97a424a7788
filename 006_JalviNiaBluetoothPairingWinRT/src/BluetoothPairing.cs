using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using System.Windows.Threading;
using CppInterface;
using JalviNia.FactorManagement.PluginInterface;

namespace JalviNia.BluetoothPairingWinRT
{
    /// <summary>
    /// Takes a device found by SearchForDevice, pairs or unpairs it, and passes pairing PIN prompts
    /// to the host's handlers on the thread that created this instance.
    /// </summary>
    public class BluetoothPairing : JalviNia.FactorManagement.PluginInterface.IBluetoothPairing
    {
        /// <summary>
        /// The dispatcher for scheduling events from Brokered Plugin to my current thread
        /// </summary>
        /// <remarks>https://stackoverflow.com/a/32876818</remarks>
        Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// The logger
        /// </summary>
        private Logging log = new Logging();

        /// <see cref="JalviNia.FactorManagement.PluginInterface.IBluetoothPairing.SearchForDevice(Byte[], String, Boolean)"/>
        public Task<BluetoothPairingDevice> SearchForDevice(byte[] address, string protocolID, bool paired)
        {
            //Transform the bytes array MAC address into the string MAC address
            string deviceAddress = string.Format(
                "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                address[0],
                address[1],
                address[2],
                address[3],
                address[4],
                address[5]);
            // Address bytes are written in index order with no separators, as two uppercase hex
            // digits each. For example, bytes 0x00 0x1A 0x7D 0xDA 0x71 0x13 become "001A7DDA7113".
            // The array needs at least six entries, or this throws.
            log.Log("BluetoothPairing", Severity.Debug, "Searching for device " + deviceAddress);

            //Set of conditions to check for to select the device
            string aqsFilter = "(System.Devices.Aep.ProtocolId:= \"" + protocolID + "\") " +
                "AND (System.Devices.Aep.CanPair:= System.StructuredQueryType.Boolean#" + (!paired).ToString() + ") " +
                "AND (System.Devices.Aep.IsPaired:=System.StructuredQueryType.Boolean#" + paired.ToString() + ") " +
                "AND (System.DeviceInterface.Bluetooth.DeviceAddress:=\"" + deviceAddress + "\")";

            //Create the device watcher looking for the device corresponding the conditions above
            DeviceWatcher deviceWatcher = DeviceInformation.CreateWatcher(aqsFilter, null, DeviceInformationKind.AssociationEndpoint);

            //Setup the handlers for changes. TetheringAP requires at least Updated and Removed event in order to fire the Added event.
            deviceWatcher.Updated += (DeviceWatcher watcher, DeviceInformationUpdate deviceInfoUpdate) =>
            {
                // Do nothing
            };

            // Updated and Removed handlers are attached even though they do nothing, because the
            // comment above says Added may not fire without them.
            deviceWatcher.Removed += (DeviceWatcher watcher, DeviceInformationUpdate deviceInfoUpdate) =>
            {
                // Do nothing
            };
            #region Device Stop Searching
            // Whichever fires first decides the result, Added with the device or
            // EnumerationCompleted with null. TrySetResult makes the second call a no-op instead
            // of an exception.
            TaskCompletionSource<BluetoothPairingDevice> tcs = new TaskCompletionSource<BluetoothPairingDevice>();
            //Action to stop the search
            Action<BluetoothPairingDevice> setResult = (BluetoothPairingDevice device) =>
            {
                // Added and EnumerationCompleted can arrive on different threads, and the lock
                // keeps Stop and TrySetResult from running for both at once.
                lock(tcs) //because of the 2 device finding methods futher below
                {
                    log.Log("BluetoothPairing", Severity.Debug, "Stopping device search");
                    //Stop the search and returns the device found (or null).
                    deviceWatcher.Stop();
                    // A null result means no matching device was enumerated. Callers must check
                    // for it before pairing.
                    tcs.TrySetResult(device);
                }
            };
            #endregion Device Stop Searching

            #region Device Finding
            //Add an handler to process the device found
            deviceWatcher.Added += (DeviceWatcher sender, DeviceInformation device) =>
            {
                log.Log("BluetoothPairing", Severity.Debug, "Found device.");
                //Stop searching and return the device found
                setResult(new WinRtDevice(device));
            };

            deviceWatcher.EnumerationCompleted += (DeviceWatcher sender, object args) =>
            {
                // Enumeration could also complete without finding the device searched if this one isn't discoverable or on even already bonded (want to bond)
                log.Log("BluetoothPairing", Severity.Debug, "Device enumeration completed");
                //Stop searching and return null indicating that the device doesn't exist.
                setResult(null);
            };
            #endregion Device Finding
            //Start the device search
            deviceWatcher.Start();

            // The task completes only from watcher events. If neither Added nor
            // EnumerationCompleted fires, it stays pending.
            return tcs.Task;
        }

        /// <see cref="JalviNia.FactorManagement.PluginInterface.IBluetoothPairing.PairDevice(BluetoothPairingDevice, PinHandlers)"/>
        public async Task<BluetoothRequestResult> PairDevice(BluetoothPairingDevice device, PinHandlers pinHandlers)
        {
            //Tethering AP setup
            DeviceInformationCustomPairing customPairing = (device as WinRtDevice).Info.Pairing.Custom;
            //Subscribe to Pairing Request event
            customPairing.PairingRequested += (sender, args) => PairingRequested(sender, args, pinHandlers);

            // configure protection level
            // NOTES:
            // 1. Remote devices with MITM protection only support encryption.
            // 2. A RFCOMM service that requires authentication only supports a protection level of encryption or higher, not Authentication.
            DevicePairingKinds ceremoniesSelected = DevicePairingKinds.ConfirmOnly | DevicePairingKinds.DisplayPin | DevicePairingKinds.ProvidePin | DevicePairingKinds.ConfirmPinMatch;
            // The ceremonies offered are the ones PairingRequested handles. ProvidePin is offered
            // here but never accepted there.
            DevicePairingProtectionLevel protectionLevel = DevicePairingProtectionLevel.Default;
            // Windows itself will pop the confirmation dialog as it is the Requested default value for ceremonySelected
            // Log that PairAsync called directly and its result
            Stopwatch timer = Stopwatch.StartNew();
            log.Log("BluetoothPairing", Severity.Debug, "Initiating pairing. Ceremonies: " + ceremoniesSelected.ToString() + " Protection: " + protectionLevel.ToString());
            // While this awaits, PairingRequested may run for the requested ceremony, and the
            // result comes only after that handler accepts or completes its deferral.
            DevicePairingResult result = await customPairing.PairAsync(ceremoniesSelected, protectionLevel);
            timer.Stop();
            log.Log("BluetoothPairing", Severity.Debug, "Pairing finished after " + timer.ElapsedMilliseconds.ToString() + " milliseconds with status " + result.Status.ToString());
            #region Pairing Result Log
            if (result.Status == DevicePairingResultStatus.AuthenticationFailure)
            {
                log.Log("BluetoothPairing", Severity.Error, "Authentication failure " + result.ProtectionLevelUsed);
                // An authentication failure gets its own error log, but the caller receives the
                // same BluetoothUnavailable as any other non-paired status.
                return BluetoothRequestResult.BluetoothUnavailable;
            }
            else
                if (result.Status == DevicePairingResultStatus.Paired)
                log.Log("BluetoothPairing", Severity.Debug, "Connected to the device successfully, encryption level " + result.ProtectionLevelUsed);
            #endregion Pairing Result Log
            return result.Status == DevicePairingResultStatus.Paired ? BluetoothRequestResult.Successful : BluetoothRequestResult.BluetoothUnavailable;
        }

        /// <see cref="JalviNia.FactorManagement.PluginInterface.IBluetoothPairing.UnpairDevice(BluetoothPairingDevice)"/>
        public async Task<BluetoothRequestResult> UnpairDevice(BluetoothPairingDevice device)
        {
            #region Paired device casting back
            // Only devices returned by SearchForDevice carry WinRT info. Any other
            // BluetoothPairingDevice is rejected without calling Windows.
            WinRtDevice winDevice = device as WinRtDevice;
            if (winDevice == null)
            {
                return BluetoothRequestResult.BluetoothUnavailable;
            }
            #endregion Paired device casting back
            //Request unpairing
            log.Log("BluetoothPairing", Severity.Debug, "Initiating unpairing.");
            var result = await winDevice.Info.Pairing.UnpairAsync();
            //Log the result of the unpairing request
            log.Log("BluetoothPairing", Severity.Debug, "Unpairing finished with status " + result.Status.ToString());
            // Every status other than Unpaired, including failures, maps to BluetoothUnavailable.
            return result.Status == DeviceUnpairingResultStatus.Unpaired ? BluetoothRequestResult.Successful : BluetoothRequestResult.BluetoothUnavailable;
        }

        /// <summary>
        /// Method to run an action in the main thread of the initiator.
        /// </summary>
        /// <param name="action">Code to be run in the main thread of the initiator</param>
        private void NotifyInitiator(NotifyAction action)
        {
            // Since we're not necessarily in the same thread as the factor manager is, we need to use an action delegate
            dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    // Exceptions thrown by the host callback are caught and logged here. Without
                    // this, they would surface on the dispatcher thread.
                    action.Invoke();
                }
                catch(Exception ex)
                {
                    log.Log("BluetoothPairing", Severity.Error, "Error when notifying initiator: " + ex.Message);
                }
            }));
        }

        #region Handle Pairing requests
        //Function handling the pairing requests raised thanks to Windows.
        private async void PairingRequested(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args, PinHandlers pinHandlers)
        {
            switch (args.PairingKind)
            {
                case DevicePairingKinds.ConfirmOnly:
                    {
                        //Nothing to do to validate the pairing. Windows pop-up the deconfirmation dialog.
                        log.Log("BluetoothPairing", Severity.Debug, "Windows will pop up the confirmation dialog");
                        // Accepting without asking the host is enough, because Windows shows its
                        // own confirmation dialog.
                        args.Accept();
                        break;
                    }
                case DevicePairingKinds.DisplayPin:
                    {
                        log.Log("BluetoothPairing", Severity.Debug, "Display of PIN requested");
                        //When windows ask to display a pin. We have to display it.
                        args.Accept();
                        // Accept is called before the host is notified. The PIN display is queued
                        // asynchronously, so pairing does not wait for it.
                        NotifyInitiator(() => pinHandlers.DisplayPin(args.Pin));
                        break;
                    }
                case DevicePairingKinds.ProvidePin:
                    {
                        // The request is never accepted, so pairing that needs a typed PIN does
                        // not succeed through this plugin.
                        log.Log("BluetoothPairing", Severity.Debug, "Requested to provide PIN (not implemented)");
                        //This plugin doesn't implement a PIN pad
                        break;
                    }
                case DevicePairingKinds.ConfirmPinMatch:
                    {
                        log.Log("BluetoothPairing", Severity.Debug, "Confirmation of PIN requested");
                        // Display deferrals are used to prevent an occasional race condition between the
                        // display surface thread and the Bluetooth pairing confirm thread
                        var displayMessageDeferral = args.GetDeferral();
                        //When windows ask to confirm a pin. We have to ask to the user if the displayed pin is the same that the one display on the AP.
                        await Task.Run(async () =>
                        {
                            // Runs on a worker thread and waits for the user's answer. The
                            // deferral keeps Windows from finishing the ceremony before Accept is
                            // called.
                            bool accepted = await pinHandlers.ConfirmPinMatch(args.Pin);
                            if (accepted)
                                args.Accept();
                            //No need to do something in case of cancel, Windows will do it

                            displayMessageDeferral.Complete();
                        });
                        // If ConfirmPinMatch throws, Complete is never reached, and the exception
                        // leaves this async void method unobserved.
                        break;
                    }
                default:
                    {
                        // Other ceremonies are neither accepted nor deferred, so Windows treats
                        // them as not confirmed.
                        log.Log("BluetoothPairing", Severity.Debug, "Unexpected pairing kind requested");
                        break;
                    }
            }
        }
        #endregion Handle Pairing Requests

        /// <summary>
        /// Method representing an action to be run in the main thread of the initiator.
        /// </summary>
        private delegate void NotifyAction();
    }
}
