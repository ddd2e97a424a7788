/*
 * Delegates, enums and sequential structs shared by the adapter actions. Several enums give one
 * value more than one name, so such names compare equal and Enum.ToString may return any of them.
 */
namespace GALDEZO.MFA.Adapter
{
    using std;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public delegate void ErrorMessageHandler(int errorCode, string message);

    internal delegate void ActionFinished(int hr);

    public enum iPhoneEnrollmentAllowed
    {
        /// <summary>
        /// NOT_ALLOWED is 0, NOT_RECOMMENDED 1 and ALLOWED 2; the aliases reuse these, so UNKNOWN
        /// equals NOT_ALLOWED and ALWAYS equals ALLOWED.
        /// </summary>
        NOT_ALLOWED,
        NOT_RECOMMENDED,
        ALLOWED,
        // The names the factor-management app (009) uses for these values.
        UNKNOWN = NOT_ALLOWED, SHOW_UNSUPPORTED = NOT_RECOMMENDED, ALWAYS = ALLOWED, supported = ALLOWED, iPhoneEnrollmentAllowed_Allowed = ALLOWED
    }

    public enum BluetoothDeviceVendor
    {
        Unknown,
        Apple,
        NonApple,
        /// <summary>
        /// Android shares the value 2 with NonApple, so a stored value cannot say which name was
        /// used.
        /// </summary>
        Android = NonApple
    }

    public enum BluetoothDeviceType
    {
        Unknown,
        Normal,
        LowEnergy,
        // 009's names: a phone app's secure link (and an iPhone) is BLE, other phones pair as classic devices.
        iPhone = LowEnergy, SecureDevice = LowEnergy, BluetoothDeviceTypeBlueToothLowEnergy = LowEnergy, Android = Normal, UnsecureDevice = Normal
    }

    /// <summary>
    /// Sequential layout keeps the fields in declaration order for marshaling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BluetoothDevice
    {
        public BluetoothDeviceType device_type;
        public bool is_paired;
        public byte[] mac_address;
        public string name;
        public BluetoothDeviceVendor device_vendor;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FactorData
    {
        public string factorDeclarationName;
        public string factorDefinitionName;
        public bool isSupported;
        public bool isEnrolled;
        public string[] actionName;
    }

    public delegate void PtdReadyHandler();

    [StructLayout(LayoutKind.Sequential)]
    public struct FactorEnrollmentProperty
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// Same shape as FactorEnrollmentProperty but a separate type, so one cannot be assigned to the
    /// other.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FactorEnrollmentParameter
    {
        public string key;
        public string value;
    }

    public delegate void ExecutionFinishedHandler();

    public delegate void ExecutionStartedHandler();

    public enum PolicyInstallationStatus
    {
        /// <summary>
        /// Unknown is -1, so default(PolicyInstallationStatus) is NotInstalled (0), not Unknown.
        /// </summary>
        Unknown = -1,
        NotInstalled = 0,
        Installed = 1,
        unknown = Unknown, error = NotInstalled, capable = Installed
    }

    public delegate void AbortedHandler();

    public enum ClickTarget
    {
        UniqueButton,
        RepeatedButton,
        NoButton
    }

    public enum FactorEnrollmentStatus
    {
        Unknown = -1, 
        NotEnrolled = 0, 
        Enrolled = 1, 
        Expired = 2, 
        Unsupported = 3, 
        NeedsPrerequisite = 4,
        /// <summary>
        /// InProgress equals NeedsPrerequisite (4), so a switch cannot list both as case labels.
        /// </summary>
        InProgress = NeedsPrerequisite
    }
}
