/*
 * Describes the Bluetooth factor, whose engine is either the secure or the software Bluetooth
 * engine, chosen by the enrollment type given at construction. GetPreferedUserAction combines
 * support, enrollment and the admin's iPhone enrollment setting to pick between the unsupported,
 * enroll and re-enroll actions, and hands itself to the enroll and re-enroll actions. Static
 * helpers read the Bluetooth device address and the phone type from an enrollment's key/value
 * properties. GetBTState runs the adapter's state query, logs the result and turns any failure
 * into null.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Model.Factors
{
    class BluetoothFactor : AFactor
    {
        public static string LocalizedDisplayName
        {
            get
            {
                return Properties.Resources.Model_Factor_BT_Name;
            }
        }

        /// <summary>
        /// Name of the (Secure) Bluetooth engine
        /// </summary>
        /// <value>The name of the engine.</value>
        public static string SecureEngineName
        {
            get { return "SecureBT"; }
        }

        /// <summary>
        /// Name of the Software Bluetooth engine
        /// </summary>
        /// <value>The name of the engine.</value>
        public static string SoftEngineName
        {
            get { return "SoftBT"; }
        }

        /// <summary>
        /// Drives EngineName. The SecurityEnrollmentType setter can change it after construction,
        /// which changes the engine name reported from then on.
        /// </summary>
        private SecurityEnrollmentType _enrollmentType;

        /// <summary>
        /// Determine the type of Bluetooth factor we need to enroll
        /// </summary>
        /// <param name="enrollmentType">Enrollment type.</param>
        public BluetoothFactor(SecurityEnrollmentType enrollmentType)
        {
            Diagnostics.Log(LocalizedDisplayName, Diagnostics.Severity.DEBUG, $"{LocalizedDisplayName} determined as {enrollmentType}");
            _enrollmentType = enrollmentType;
        }

        public override string EngineName
        {
            // Computed on every read, so it follows the current enrollment type: Secure gives
            // SecureBT, Soft gives SoftBT, and anything else gives Unknown.
            get { return SecurityEnrollmentTypeToEngineName(_enrollmentType); }
        }

        public override string LocalizedName
        {
            get
            {
                return Properties.Resources.Model_Factor_BT_Name;
            }
        }

        public override SecurityEnrollmentType SecurityEnrollmentType
        {
            get { return _enrollmentType; }
            set { _enrollmentType = value; }
        }

        /// <summary>
        /// Is the Bluetooth factor allowed by the admin.
        /// </summary>
        /// <returns><c>true</c>, if factor is allowed, <c>false</c> otherwise.</returns>
        public override bool IsFactorAllowed()
        {
            // GetEnrollmentState returns a task, and Wait blocks the caller until it finishes.
            // Only the value iPhoneEnrollmentAllowed_Allowed counts as allowed.
            var task = GetEnrollmentState();
            task.Wait();
            return GALDEZO.MFA.Adapter.iPhoneEnrollmentAllowed.iPhoneEnrollmentAllowed_Allowed == task.Result;
        }

        public override async Task<IUserAction> GetPreferedUserAction()
        {
            if (!IsFactorSupported())
            {
                return new UserActions.UnsupportedBT();
            }

            var isEnrolled = await IsFactorEnrolled();
            // An enrolled factor that is not allowed falls through to the enroll action rather
            // than re-enroll. Because && stops early, IsFactorAllowed is called only when the
            // factor is enrolled.
            if (isEnrolled && IsFactorAllowed())
            {
                return new UserActions.ReenrollBluetooth(this);
            }
            else
            {
                return new UserActions.EnrollBluetooth(this);
            }
        }

        public override BitmapImage FactorIcon
        {
            get
            {
                return new BitmapImage(new Uri("/MfaFactorManagement;component/Graphics/Mobile.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Converts a security enrollment type to an engine name
        /// </summary>
        /// <returns>The engine name.</returns>
        /// <param name="eType">E type.</param>
        private static string SecurityEnrollmentTypeToEngineName(SecurityEnrollmentType eType)
        {
            switch (eType)
            {
                case SecurityEnrollmentType.Secure:
                    return SecureEngineName;
                case SecurityEnrollmentType.Soft:
                    return SoftEngineName;
                case SecurityEnrollmentType.Unknown:
                    return "Unknown";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Property keys looked up in the enrollment data's properties, and the exact phone value
        /// that marks an iPhone.
        /// </summary>
        private const string BDADDRESS = "BDAddress";
        private const string PHONE_TYPE = "Phone";
        private const string PHONE_TYPE_IPHONE = "iPhone";

        public enum PhoneType { Other, iPhone };

        /// <summary>
        /// Determines the BD address for the given enrollmentData.
        /// </summary>
        /// <returns>The enrolled bdaddress.</returns>
        /// <param name="enrollmentData">Enrollment data.</param>
        public static byte[] GetEnrolledBDAddress(GALDEZO.MFA.Adapter.FactorEnrollmentData enrollmentData)
        {
            if(enrollmentData == null)
            {
                return null;
            }

            // The first property whose key is exactly BDAddress is used, and later duplicates are
            // ignored.
            var prop = enrollmentData.properties.Where(p => p.key == BDADDRESS).FirstOrDefault();

            // A match without a key or without a value is treated as having no enrolled address.
            if (prop.key == null)
            {
                return null;
            }

            if (prop.value == null)
            {
                return null;
            }

            var mat = new System.Collections.Generic.List<byte>();
            // Each colon-separated part is parsed as one hexadecimal byte, so "0A:FF:10" gives
            // {0x0A, 0xFF, 0x10}. No length is enforced, and a part that is not hex or is above FF
            // makes Convert.ToByte throw.
            var parts = prop.value.Split(':');
            foreach (var p in parts)
            {
                mat.Add(Convert.ToByte(p, 16));
            }

            return mat.ToArray();
        }

        /// <summary>
        /// Determines the phone type for the given enrollmentData.
        /// </summary>
        /// <returns>The phone type.</returns>
        /// <param name="enrollmentData">Enrollment data.</param>
        public static PhoneType GetPhoneType(GALDEZO.MFA.Adapter.FactorEnrollmentData enrollmentData)
        {
            if(enrollmentData == null)
            {
                return PhoneType.Other;
            }

            // Same lookup as for the address: the first matching key wins, and a missing key or
            // value gives Other.
            var prop = enrollmentData.properties.Where(p => p.key == PHONE_TYPE).FirstOrDefault();

            if (prop.key == null)
            {
                return PhoneType.Other;
            }

            if (prop.value == null)
            {
                return PhoneType.Other;
            }

            var phoneType = prop.value;
            // String == is an ordinal, case-sensitive comparison, so "iphone" or "iPhone " yield
            // Other.
            if (phoneType == PHONE_TYPE_IPHONE)
            {
                return PhoneType.iPhone;
            }

            return PhoneType.Other;
        }

        /// <summary>
        /// Writes the state at DEBUG level only: a header line with the factor name, then one line
        /// per field.
        /// </summary>
        private static void LogBTState(string factorName, BTStateData btState)
        {
            var logLevel = Diagnostics.Severity.DEBUG;
            Diagnostics.Log(LocalizedDisplayName, logLevel, $"BTStateData[{factorName}]:");
            Diagnostics.Log(LocalizedDisplayName, logLevel, "\tisFactorSupported: " + btState.isFactorSupported);
            Diagnostics.Log(LocalizedDisplayName, logLevel, "\tiPhoneEnrollmentAllowed: " + btState.state);
        }

        /// <summary>
        /// Gets the BT state.
        /// </summary>
        /// <returns>The BT state.</returns>
        /// <param name="factorName">Factor name.</param>
        public static async Task<BTStateData> GetBTState(string factorName)
        {
            try
            {
                // The using block disposes the action even when running it or reading its state
                // throws.
                using(var sdpAction = new GetBTStateAction(factorName))
                {
                    await sdpAction.ExecuteAsync();
                    var btState = sdpAction.getBTState();
                    LogBTState(factorName, btState);
                    return btState;
                }
            }
            catch (Exception e)
            {
                // Any exception from building, running or reading the action is logged as a
                // warning and reported as null, so callers must handle a null state.
                Diagnostics.Log(LocalizedDisplayName, Diagnostics.Severity.WARNING, $"Exception: When executing GetBTStateAction(), the adapter threw an error. Error Message: {e.Message}");
                return null;
            }
        }
    }
}
