namespace GALDEZO.MFA.Adapter
{
    using std;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Receives a result code together with its message text.
    /// </summary>
    public delegate void ErrorMessageHandler(int errorCode, string message);

    internal delegate void ActionFinished(int hr);

    /// <summary>
    /// Values run from 0 to 2 in declaration order, so reordering them changes the numbers.
    /// </summary>
    public enum iPhoneEnrollmentAllowed
    {
        NOT_ALLOWED,
        NOT_RECOMMENDED,
        ALLOWED
    }

    public enum BluetoothDeviceVendor
    {
        Unknown,
        Apple,
        NonApple
    }

    public enum BluetoothDeviceType
    {
        Unknown,
        Normal,
        LowEnergy
    }

    /// <summary>
    /// Field order is the layout order; keep it when changing fields.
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

    [StructLayout(LayoutKind.Sequential)]
    public struct FactorEnrollmentParameter
    {
        public string key;
        public string value;
    }

    public delegate void ExecutionFinishedHandler();

    public delegate void ExecutionStartedHandler();

    /// <summary>
    /// -1 is kept apart from NotInstalled, so a failed check is not taken as a "no".
    /// </summary>
    public enum PolicyInstallationStatus
    {
        Unknown = -1,
        NotInstalled = 0,
        Installed = 1
    }

    public delegate void AbortedHandler();

    public enum ClickTarget
    {
        UniqueButton,
        RepeatedButton,
        NoButton
    }

    /// <summary>
    /// -1 means the status is not known. The other values run from 0 to 4 and should not be
    /// renumbered.
    /// </summary>
    public enum FactorEnrollmentStatus
    {
        Unknown = -1, 
        NotEnrolled = 0, 
        Enrolled = 1, 
        Expired = 2, 
        Unsupported = 3, 
        NeedsPrerequisite = 4
    }
}
