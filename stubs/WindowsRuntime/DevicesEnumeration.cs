// Stand-in for the Windows Runtime's Windows.Devices.Enumeration (the Bluetooth radio), with only the
// members the Bluetooth pairing plug-in (006) uses. A watcher reports the devices in range that its
// query selects, and pairing and unpairing change their paired state, both through the radio stand-in
// (stubs/BluetoothRadio). A classic device pairs by comparing a PIN, a BLE device by showing one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BluetoothRadioStandIn;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint,
    }

    [Flags]
    public enum DevicePairingKinds
    {
        ConfirmOnly = 1,
        DisplayPin = 2,
        ProvidePin = 4,
        ConfirmPinMatch = 8,
    }

    public enum DevicePairingProtectionLevel
    {
        Default,
    }

    public enum DevicePairingResultStatus
    {
        Paired,
        AuthenticationFailure,
        Failed,
    }

    public enum DeviceUnpairingResultStatus
    {
        Unpaired,
        Failed,
    }

    public class DeviceInformation
    {
        internal DeviceInformation(string address)
        {
            Pairing = new DeviceInformationPairing(address);
        }

        public DeviceInformationPairing Pairing { get; }

        /// <summary>
        /// This stub ignores additionalProperties and kind. Windows uses them to choose the device
        /// kind and the properties each result carries.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher(aqsFilter);
        }
    }

    public class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate()
        {
        }
    }

    /// <summary>
    /// Start reports each device in range that meets every "(property:= value)" condition of the
    /// query, then the end of the enumeration, unless Stop came first.
    /// </summary>
    public class DeviceWatcher
    {
        const string BleProtocolId = "{bb7bb05e-5972-42b5-94fc-76eaa7084d49}";

        const string ClassicProtocolId = "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}";

        static readonly Regex Condition = new Regex(@"\(\s*([\w.]+)\s*:=\s*(""[^""]*""|[^\s)]+)\s*\)");

        readonly string aqsFilter;

        volatile bool stopped;

        internal DeviceWatcher(string aqsFilter)
        {
            this.aqsFilter = aqsFilter;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        // Updated and Removed are never raised here: a search reads the devices in range once.
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;

        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        public void Start()
        {
            stopped = false;
            Task.Run(() =>
            {
                foreach (RadioDevice device in BluetoothRadio.InRange().Where(Selects))
                {
                    if (!stopped)
                    {
                        Added?.Invoke(this, new DeviceInformation(device.Address));
                    }
                }
                if (!stopped)
                {
                    EnumerationCompleted?.Invoke(this, null);
                }
            });
        }

        public void Stop()
        {
            stopped = true;
        }

        bool Selects(RadioDevice device)
        {
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "System.Devices.Aep.ProtocolId", device.Ble ? BleProtocolId : ClassicProtocolId },
                { "System.Devices.Aep.IsPaired", "System.StructuredQueryType.Boolean#" + device.Paired },
                { "System.Devices.Aep.CanPair", "System.StructuredQueryType.Boolean#" + !device.Paired },
                { "System.DeviceInterface.Bluetooth.DeviceAddress", device.Address },
            };
            // Only "(name:= value)" conditions are read, and all of them must hold. This stub
            // drops OR, NOT and other operators, which Windows evaluates.
            foreach (Match condition in Condition.Matches(aqsFilter))
            {
                string value;
                if (!properties.TryGetValue(condition.Groups[1].Value, out value)
                    || !string.Equals(value, condition.Groups[2].Value.Trim('"'), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class DeviceInformationPairing
    {
        readonly string address;

        internal DeviceInformationPairing(string address)
        {
            this.address = address;
            Custom = new DeviceInformationCustomPairing(address);
        }

        public DeviceInformationCustomPairing Custom { get; }

        public IAsyncOperation<DeviceUnpairingResult> UnpairAsync()
        {
            return new AsyncOperation<DeviceUnpairingResult>(() => Task.FromResult(new DeviceUnpairingResult(
                BluetoothRadio.SetPaired(address, false) ? DeviceUnpairingResultStatus.Unpaired : DeviceUnpairingResultStatus.Failed)));
        }
    }

    public class DeviceInformationCustomPairing
    {
        readonly string address;

        internal DeviceInformationCustomPairing(string address)
        {
            this.address = address;
        }

        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        /// <summary>
        /// Asks the handlers of PairingRequested for the device's ceremony, with a new six-digit PIN,
        /// and pairs the device when they accept it.
        /// </summary>
        public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported, DevicePairingProtectionLevel minProtectionLevel)
        {
            return new AsyncOperation<DevicePairingResult>(async () =>
            {
                RadioDevice device = BluetoothRadio.InRange().FirstOrDefault(d => d.Address == address && !d.Paired);
                if (device == null)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.Failed, minProtectionLevel);
                }
                DevicePairingKinds kind = device.Ble ? DevicePairingKinds.DisplayPin : DevicePairingKinds.ConfirmPinMatch;
                if ((pairingKindsSupported & kind) == 0)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.Failed, minProtectionLevel);
                }
                var request = new DevicePairingRequestedEventArgs(kind, new Random().Next(1000000).ToString("D6"));
                PairingRequested?.Invoke(this, request);
                await request.Answered;
                if (!request.Accepted)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.AuthenticationFailure, minProtectionLevel);
                }
                return new DevicePairingResult(BluetoothRadio.SetPaired(address, true) ? DevicePairingResultStatus.Paired : DevicePairingResultStatus.Failed,
                    minProtectionLevel);
            });
        }
    }

    public class DevicePairingRequestedEventArgs
    {
        Deferral deferral;

        volatile bool accepted;

        internal DevicePairingRequestedEventArgs(DevicePairingKinds pairingKind, string pin)
        {
            PairingKind = pairingKind;
            Pin = pin;
        }

        public DevicePairingKinds PairingKind { get; }

        public string Pin { get; }

        internal bool Accepted
        {
            get { return accepted; }
        }

        /// <summary>
        /// Done when the handler returned, or, if it took a deferral, when that is completed.
        /// </summary>
        internal Task Answered
        {
            get { return deferral == null ? Task.FromResult(true) : deferral.Completed; }
        }

        public void Accept()
        {
            accepted = true;
        }

        public Deferral GetDeferral()
        {
            deferral = new Deferral();
            return deferral;
        }
    }

    public class DevicePairingResult
    {
        internal DevicePairingResult(DevicePairingResultStatus status, DevicePairingProtectionLevel protectionLevelUsed)
        {
            Status = status;
            ProtectionLevelUsed = protectionLevelUsed;
        }

        public DevicePairingResultStatus Status { get; }

        public DevicePairingProtectionLevel ProtectionLevelUsed { get; }
    }

    public class DeviceUnpairingResult
    {
        internal DeviceUnpairingResult(DeviceUnpairingResultStatus status)
        {
            Status = status;
        }

        public DeviceUnpairingResultStatus Status { get; }
    }
}
