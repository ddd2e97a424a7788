/*
 * Each action stores its constructor inputs in readonly fields. When run, it makes one
 * Engine.Call: a request name, then those inputs, with users given as the string form of their
 * SID. It then copies named fields or tagged rows from the string[][] reply into its result
 * members and returns the engine's code unchanged. Results stay null, empty or Unknown until
 * Execute has run, so callers read them after the task from ExecuteAsync completes. The parse is
 * done whatever hr is, and a missing field falls back to a default such as "0".
 */
namespace GALDEZO.MFA.Adapter
{
    using System;
    using System.Linq;
    using System.Security.Principal;

    // The managed side of the actions that the factor-management application runs: their
    // constructors, the engine request each one makes and the members that hold the answer.

    /// <summary>
    /// All the policy's factors for a user, with their enrollment and the actions that use them.
    /// </summary>
    public class AllFactorsDataAction : Action
    {
        private readonly SecurityIdentifier user;
        private PolicyFactorsData factorsData;

        public AllFactorsDataAction(SecurityIdentifier user)
        {
            this.user = user;
        }

        public PolicyFactorsData getFactorsData()
        {
            return this.factorsData;
        }

        internal override int Execute()
        {
            string[][] reply;
            // user.Value is the SID's string form, e.g. "S-1-5-21-...", which the engine receives
            // in place of a name.
            int hr = Engine.Call(out reply, "factors", this.user.Value);
            // A field that is present but not a decimal number makes uint.Parse throw; on the
            // worker thread that faults the task ExecuteAsync returned.
            this.factorsData = new PolicyFactorsData
            {
                user = this.user.Value,
                version = uint.Parse(Engine.Field(reply, "version", 1) ?? "0"),
                factors = Engine.Lines(reply, "factor").Select(Engine.Factor).ToArray()
            };
            return hr;
        }
    }

    /// <summary>
    /// One action of the policy: its factor sets (any one set, completely enrolled, satisfies the
    /// action), the factors they name and the action's properties (null when it has none).
    /// </summary>
    public partial class FactorsDataAction
    {
        private readonly string actionName;
        private readonly SecurityIdentifier user;
        private PolicyActionFactorsData policyActionFactorsData;

        public FactorsDataAction(string actionName, SecurityIdentifier user)
        {
            this.actionName = actionName;
            this.user = user;
        }

        public PolicyActionFactorsData getPolicyActionFactorsData()
        {
            return this.policyActionFactorsData;
        }

        internal override int Execute()
        {
            string[][] reply;
            int hr = Engine.Call(out reply, "action", this.actionName, this.user.Value);
            // Each "set" row drops its leading tag, so a row {"set", "pin", "bt"} becomes the set
            // {"pin", "bt"}; the field keeps the sets and the data object shares the same array.
            this.m_factorSets = Engine.Lines(reply, "set").Select(line => line.Skip(1).ToArray()).ToArray();
            // Properties are gathered first so that an empty result can be turned into null below,
            // rather than handing back an empty array.
            string[][] properties = Engine.Lines(reply, "property").Select(line => line.Skip(1).ToArray()).ToArray();
            this.policyActionFactorsData = new PolicyActionFactorsData
            {
                version = uint.Parse(Engine.Field(reply, "version", 1) ?? "0"),
                sets = this.m_factorSets,
                factors = Engine.Lines(reply, "factor").Select(Engine.Factor).ToArray(),
                properties = properties.Length == 0 ? null : properties
            };
            return hr;
        }
    }

    public partial class GetFactorEnrollmentDataAction
    {
        private readonly SecurityIdentifier user;
        private readonly string factorName;
        private FactorEnrollmentData factorEnrollmentData;

        public GetFactorEnrollmentDataAction(SecurityIdentifier user, string factorName)
        {
            this.user = user;
            this.factorName = factorName;
        }

        public FactorEnrollmentData getFactorEnrollmentData()
        {
            return this.factorEnrollmentData;
        }

        internal override int Execute()
        {
            string[][] reply;
            // The request gives the user before the factor, the same order the other per-user
            // requests use.
            int hr = Engine.Call(out reply, "enrollment", this.user.Value, this.factorName);
            this.factorEnrollmentData = new FactorEnrollmentData
            {
                isEnrolled = Engine.Field(reply, "enrolled", 1) == "1",
                properties = Engine.Properties(reply)
            };
            return hr;
        }
    }

    /// <summary>
    /// The parameters the policy sets for enrolling a factor, such as the PIN's minimum length.
    /// </summary>
    public partial class GetFactorEnrollmentParametersAction
    {
        private readonly string factorName;
        private FactorEnrollmentParameter[] factorEnrollmentParameters;

        public GetFactorEnrollmentParametersAction(string factorName)
        {
            this.factorName = factorName;
        }

        public FactorEnrollmentParameter[] getFactorEnrollmentParameters()
        {
            return this.factorEnrollmentParameters;
        }

        internal override int Execute()
        {
            string[][] reply;
            int hr = Engine.Call(out reply, "parameters", this.factorName);
            // A "parameter" row is tag, key, value; a row with fewer than three entries throws
            // IndexOutOfRangeException during ToArray, faulting the task.
            this.factorEnrollmentParameters = Engine.Lines(reply, "parameter").Select(l => new FactorEnrollmentParameter { key = l[1], value = l[2] }).ToArray();
            return hr;
        }
    }

    public partial class CheckPolicyIsInstalled
    {
        /// <summary>
        /// Stays Unknown until Execute has run, so a caller can tell "not yet asked" from a real
        /// status.
        /// </summary>
        public PolicyInstallationStatus InstallationStatus { get; private set; } = PolicyInstallationStatus.Unknown;

        internal override int Execute()
        {
            string[][] reply;
            int hr = Engine.Call(out reply, "policy");
            // A missing "installation" field parses as "0"; the number is cast to the native enum
            // and then mapped to the managed one.
            this.InstallationStatus = Module1.ToManagedInstallationStatus((galdezo.mfa.adapter.PolicyInstallationStatus) int.Parse(Engine.Field(reply, "installation", 1) ?? "0"));
            return hr;
        }
    }

    /// <summary>
    /// Enrolls a factor whose engine takes the user's proof itself, under the caller's window.
    /// </summary>
    public partial class EnrollFactor
    {
        private readonly SecurityIdentifier user;
        private readonly string factorName;
        private readonly UiContext uiContext;

        public EnrollFactor(SecurityIdentifier user, string factorName, UiContext uiContext)
        {
            this.user = user;
            this.factorName = factorName;
            this.uiContext = uiContext;
        }

        public FactorEnrollmentStatus EnrollmentStatus { get; private set; } = FactorEnrollmentStatus.Unknown;

        internal override int Execute()
        {
            string[][] reply;
            // Engine.Window passes on the caller's window so that the engine can show its own
            // proof prompt under it; the call blocks the worker thread until the engine answers.
            int hr = Engine.Call(out reply, "enroll", this.user.Value, this.factorName, Engine.Window(this.uiContext));
            // As with installation status, an absent "status" field is read as native value 0
            // before conversion.
            this.EnrollmentStatus = Module1.ToManagedEnrollmentStatus((galdezo.mfa.adapter.FactorEnrollmentStatus) int.Parse(Engine.Field(reply, "status", 1) ?? "0"));
            return hr;
        }
    }

    /// <summary>
    /// Enrolls a factor whose secret the user enters on the protected display, such as the PIN.
    /// </summary>
    public partial class EnrollPtdFactor
    {
        private readonly SecurityIdentifier user;
        private readonly string factorName;

        public EnrollPtdFactor(SecurityIdentifier user, string factorName)
        {
            this.user = user;
            this.factorName = factorName;
        }

        internal override int ExecutePtd()
        {
            string[][] reply;
            // "ptd-open" prepares the display for this user and factor; an error here returns at
            // once, before PtdReady is raised or any entry is awaited.
            int hr = Engine.Call(out reply, "ptd-open", this.user.Value, this.factorName);
            // On success WaitForEntry raises PtdReady and repeats "ptd-submit" for each user
            // submit until the engine accepts it, fails with an error code, or Abort turns the
            // wait into FAIL.
            return ErrorCode.IsErrorCode(hr) ? hr : this.WaitForEntry("ptd-submit", this.user.Value, this.factorName);
        }
    }

    /// <summary>
    /// Enrolls the paired Bluetooth device with that address as the user's phone.
    /// </summary>
    public partial class EnrollBluetoothFactor
    {
        private readonly SecurityIdentifier user;
        private readonly string factorName;
        private readonly byte[] address;
        private readonly BluetoothDeviceType deviceType;

        public EnrollBluetoothFactor(SecurityIdentifier user, string factorName, byte[] address, BluetoothDeviceType deviceType)
        {
            this.user = user;
            this.factorName = factorName;
            this.address = address;
            this.deviceType = deviceType;
        }

        internal override int ExecutePtd()
        {
            string[][] reply;
            // PtdReady is raised before the single call, because that call does not return until
            // the engine has finished with the display; there is no retry loop here.
            this.RaisePtdReady();
            // BitConverter.ToString gives "A1-B2-C3-D4-E5-F6" for a six-byte address, and removing
            // the dashes yields "A1B2C3D4E5F6", the 12-digit form that "device" rows use.
            return Engine.Call(out reply, "enroll-bt", this.user.Value, this.factorName, BitConverter.ToString(this.address).Replace("-", ""), (int) Module1.ToNativeBluetoothDeviceType(this.deviceType));
        }
    }

    /// <summary>
    /// Unenrolls a factor once the engine has the user's proof, taken under the caller's window.
    /// </summary>
    public partial class ProofedUnenrollFactor
    {
        private readonly SecurityIdentifier user;
        private readonly string factorName;
        private readonly UiContext uiContext;

        public ProofedUnenrollFactor(SecurityIdentifier user, string factorName, UiContext uiContext)
        {
            this.user = user;
            this.factorName = factorName;
            this.uiContext = uiContext;
        }

        internal override int Execute()
        {
            string[][] reply;
            return Engine.Call(out reply, "unenroll", this.user.Value, this.factorName, Engine.Window(this.uiContext));
        }
    }

    /// <summary>
    /// The Bluetooth devices in range that a Bluetooth factor could enroll.
    /// </summary>
    public partial class GetBluetoothDevices
    {
        private readonly SecurityIdentifier user;
        private readonly string factorName;

        public GetBluetoothDevices(SecurityIdentifier user, string factorName)
        {
            this.user = user;
            this.factorName = factorName;
        }

        /// <summary>
        /// Starts as an empty array, not null, so a caller can enumerate it before Execute has run.
        /// </summary>
        public BluetoothDevice[] Devices { get; private set; } = new BluetoothDevice[0];

        internal override int Execute()
        {
            string[][] reply;
            int hr = Engine.Call(out reply, "devices", this.user.Value, this.factorName);
            // A "device" line: address (12 hex digits), type, paired (1 or 0), vendor, name.
            this.Devices = Engine.Lines(reply, "device").Select(l => new BluetoothDevice
            {
                mac_address = Enumerable.Range(0, 6).Select(i => Convert.ToByte(l[1].Substring(2 * i, 2), 16)).ToArray(),
                device_type = (BluetoothDeviceType) int.Parse(l[2]),
                is_paired = l[3] == "1",
                device_vendor = (BluetoothDeviceVendor) int.Parse(l[4]),
                name = l[5]
            }).ToArray();
            return hr;
        }
    }

    /// <summary>
    /// Whether a Bluetooth factor is supported here, and how far it allows an iPhone to enroll.
    /// </summary>
    public partial class GetBTStateAction
    {
        private readonly string factorName;
        private BTStateData btState;

        public GetBTStateAction(string factorName)
        {
            this.factorName = factorName;
        }

        public BTStateData getBTState()
        {
            return this.btState;
        }

        internal override int Execute()
        {
            string[][] reply;
            // Only the factor name is sent; unlike the enrollment requests, this query takes no
            // user.
            int hr = Engine.Call(out reply, "btstate", this.factorName);
            // Support requires the exact text "1". An absent "iphone" field gives enum value 0.
            this.btState = new BTStateData
            {
                isFactorSupported = Engine.Field(reply, "supported", 1) == "1",
                state = (iPhoneEnrollmentAllowed) int.Parse(Engine.Field(reply, "iphone", 1) ?? "0")
            };
            return hr;
        }
    }
}
