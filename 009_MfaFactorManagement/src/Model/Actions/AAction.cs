using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Policy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

namespace MfaFactorManagement.Model.Actions
{
    /// <summary>
    /// Reads one action's certificate state from the registry in the constructor. Values are not
    /// refreshed afterward.
    /// </summary>
    public class ActionCertificateStatus
    {
        /// <summary>
        /// Prevents construction without an action name.
        /// </summary>
        private ActionCertificateStatus() { }
        public ActionCertificateStatus(string actionName)
        {
            // Per-user path under HKCU, keyed by the action's engine name. The policy path is
            // machine-wide under HKLM.
            CertificateRegistryPath = "SOFTWARE\\Intel\\JalviNia\\SmartCardTasks\\" + actionName;
            CertificatePolicyPath = "SOFTWARE\\Policies\\Intel\\Intel IPT with PKI";
            ReadCertificateStatus();
            ReadCertificatePolicy();
        }

        string CertificateRegistryPath { get; set; }
        string CertificatePolicyPath { get; set; }
        string Thumbprint { get; set; }
        long ExpirationDate { get; set; }
        long CardDeleteTime { get; set; }
        long KeyCreateTime { get; set; }
        /// <summary>
        /// Local time converted to UTC file time in 100-nanosecond ticks, the unit the stored times
        /// are compared in.
        /// </summary>
        long Now { get { return DateTime.Now.ToFileTime(); } }
        void ReadCertificateStatus()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CertificateRegistryPath))
                {
                    // A missing key leaves the defaults: no thumbprint and all times 0.
                    if (key == null)
                    {
                        return;
                    }
                    object obj = key.GetValue("Thumbprint");
                    if (obj != null)
                    {
                        Thumbprint = obj.ToString();
                    }
                    else
                    {
                        Thumbprint = null;
                    }
                    obj = key.GetValue("ExpirationDate");
                    if (obj != null)
                    {
                        // Unboxing requires a QWORD value; any other type throws and is handled
                        // below.
                        ExpirationDate = (long)obj;
                    }
                    else
                    {
                        ExpirationDate = 0;
                    }
                    obj = key.GetValue("KeyCreateTime");
                    if (obj != null)
                    {
                        KeyCreateTime = (long)obj;
                    }
                    else
                    {
                        KeyCreateTime = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("ActionCertificateStatus: ReadCertificateStatus exception=%s", Diagnostics.Severity.DEBUG, e.Message);
                // Only KeyCreateTime is reset here; values read before the exception stay as read.
                KeyCreateTime = 0;
            }
        }

        void ReadCertificatePolicy()
        {
            try
            {
                // Policy is read from HKLM, so it is the same for every user of the machine.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(CertificatePolicyPath))
                {
                    if (key == null)
                    {
                        return;
                    }
                    object obj = key.GetValue("CardDeleteTime");
                    if (obj != null)
                    {
                        CardDeleteTime = (long)obj;
                    }
                    else
                    {
                        CardDeleteTime = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("ActionCertificateStatus: ReadCertificatePolicy exception=%s", Diagnostics.Severity.DEBUG, e.Message);
                CardDeleteTime = 0;
            }
        }

        public bool CertificateExists()
        {
            // An empty or missing Thumbprint means no certificate.
            return (Thumbprint != null && Thumbprint.Length > 0);
        }

        public bool IsCertificateRevoked()
        {
            // Example: a key created at 100 with CardDeleteTime 200 is revoked. When both are
            // absent (0), it is not revoked.
            return (CardDeleteTime > KeyCreateTime);
        }

        public bool IsCertificateExpired()
        {
            // A missing ExpirationDate reads as 0 and so counts as expired.
            return (ExpirationDate < Now);
        }
    }


    /// <summary>
    /// An action represents a policy rule that enables actions locally on the
    /// PC with Intel® Authenticate One Time Password, Fingerprint, Matrix Card,
    /// or PIN. For example, policy can be defined to require the OTP factor
    /// for VPN Login or to allow PIN and Fingerprint factors for Windows Sign On.
    /// </summary>
    public abstract class AAction
    {
        /// <summary>
        /// Cached on first fetch and kept for the life of the action; no lock guards it.
        /// </summary>
        private GALDEZO.MFA.Adapter.PolicyActionFactorsData _policyActionFactorsData;

        /// <summary>
        /// Each action has an associated icon, which should allow the user to more easily
        /// distinguish the different factors.
        /// </summary>
        public abstract BitmapImage Icon { get; }

        /// <summary>
        /// The engine name of the action, which is intended to be used
        /// when doing internal comparisons. This string cannot be changed unless it's also
        /// changed in the registry defined in policy.
        /// </summary>
        public abstract string EngineName { get; }

        /// <summary>
        /// The localized name for the title of the action for the UX.
        /// </summary>
        public abstract string LocalizedName { get; }
        IDiscoveryApi DiscoveryApi { get { return MfaFactorManagement.Model.DiscoveryApi.GetInstance(); } }

        /// <summary>
        /// Each action builds its own policy reader over registry access.
        /// </summary>
        protected MfabPolicy policy = new MfabPolicy(new RegistryAccess());

        /// <summary>
        /// Whether the action is enabled.
        /// </summary>
        public bool Enabled { get { return true; } }

        /// <summary>
        /// Check if managed by policy, meaning it can only changed through
        /// policy
        /// </summary>
        /// <returns>Whether the action is managed by policy</returns>
        public async Task<bool> IsManaged()
        {
            // Each property is a pair: index 0 holds the key and index 1 the value.
            GALDEZO.MFA.Adapter.PolicyActionFactorsData policyActionFactorsData = await PolicyActionFactorsData();
            if (policyActionFactorsData.properties == null)
            {
                return false;
            }
            foreach (var prop in policyActionFactorsData.properties)
            {
                // Key and value both match case-sensitively, so "True" does not count.
                if (prop[0] == "IS_MANAGED" && prop[1] == "true")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the action should be shown within uses. For example,
        /// internal-only actions like Walk Away lock should be hidden.
        /// </summary>
        public virtual bool Shown { get { return true; } }

        /// <summary>
        /// Adds a factor to the list of factors that are in a shared
        /// factor/action relationship.
        /// </summary>
        public void AddFactor(AFactor factor)
        {
            // Keyed by EngineName; adding a factor with the same name replaces the earlier one.
            _factors[factor.EngineName] = factor;
        }

        /// <summary>
        /// Returns the Policy Action Factors Data from the Discovery API
        /// </summary>
        /// <returns>PolicyActionFactorsData</returns>
        public async Task<PolicyActionFactorsData> PolicyActionFactorsData()
        {
            // There is no clear method, so reloading needs a new action instance.
            if (_policyActionFactorsData == null)
            {
                _policyActionFactorsData = await DiscoveryApi.GetPolicyActionFactorsDataFromAdapter(EngineName);
            }

            return _policyActionFactorsData;
        }

        /// <summary>
        /// Uses Factors to compute a shared factor/action status:
        /// Enough = just enough factors enrolled to use action
        /// NotEnough = just not enough factors enrolled to use action
        /// All = all factors enrolled to use action
        /// </summary>
        /// <returns>Action Status</returns>
        public async Task<ActionStatus> GetStatus()
        {
            GALDEZO.MFA.Adapter.PolicyActionFactorsData policyActionFactorsData = await PolicyActionFactorsData();

            // from discovery, get any factor set(s) that are not possible due to policy of either SoftFP or SecureFP but not both
            string[][] factorsSets = await removeNotRelevantFactorInstances(policyActionFactorsData.sets, "SecureFP", "SoftFP");

            // from discovery, get any factor set(s) that may not be possible due to policy of either SoftBluetooth or SecureBluetooth but not both
            factorsSets = await removeNotRelevantFactorInstances(factorsSets, BluetoothFactor.SecureEngineName, BluetoothFactor.SoftEngineName);

            // if all sets are filtered, log and return error as something is very wrong
            bool hasSets = factorsSets.Any();
            // Throws ArgumentException when filtering leaves no sets, so callers must handle it.
            if (!hasSets)
            {
                throw new ArgumentException(string.Format("{0} does not have any factor sets", EngineName));
            }
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, string.Format("{0} action {1} factor sets", EngineName, (hasSets ? "HAS" : "DOES NOT HAVE")));

            // Counted over the sets left after the soft/secure filtering.
            int completelyEnrolledSetCount = await CompletelyEnrolledFactorSetCount(factorsSets);
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, string.Format("{0} completely enrolled factor set{1} for action {2}", completelyEnrolledSetCount, completelyEnrolledSetCount == 1 ? "" : "s", EngineName));
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, string.Format("{0} factor set{1} for action {2}", factorsSets.Length, factorsSets.Length == 1 ? "" : "s", EngineName));


            // Example: with 3 sets after filtering, 0 complete gives NotEnough, 3 gives All, and 1
            // or 2 gives Enough.
            if (completelyEnrolledSetCount == 0)
            {
                return ActionStatus.NotEnough;
            }
            else if (completelyEnrolledSetCount == factorsSets.Length)
            {
                return ActionStatus.All;
            }
            else
            {
                return ActionStatus.Enough;
            }
        }

        /// <summary>
        /// Certificate status for an action. Policy can revoke a certificate based
        /// on the action's CardDeleteTime and the User's KeyCreateTime.
        /// </summary>
        public ActionCertificateStatus ActionCertificateStatus
        {
            get
            {
                // Builds a new instance on each access, so the registry is read again every time.
                return new ActionCertificateStatus(EngineName);
            }
        }

        /// <summary>
        /// List of factors that are in a shared factor/action relationship.
        /// </summary>
        public List<AFactor> Factors { get { return _factors.Values.ToList(); } }

        /// <summary>
        /// Zero (0) based ascending order for the action. The smaller number should
        /// be displayed at the top of the list.
        /// </summary>
        public int ListOrder { get; set; }

        /// <summary>
        /// UIElement for displayed additional information. If not have it can return null.
        /// The XAML for OSLogin should be usable as an example for an implementation of 
        /// this virtual property.
        /// </summary>
        public virtual UIElement AdditionalInfoControl { get { return null; } }

        /// <summary>
        /// Dictionary of factors that are in a shared factor/action relationship.
        /// </summary>
        Dictionary<string, AFactor> _factors = new Dictionary<string, AFactor>();

        /// <summary>
        /// Count the number of the given factor sets completely enrolled.
        /// </summary>
        private async Task<int> CompletelyEnrolledFactorSetCount(string[][] sets)
        {
            // A set counts only when every factor in it is known to discovery and enrolled. An
            // empty set counts as complete.
            int count = 0;
            foreach (string[] factorSet in sets)
            {
                bool setComplete = true;
                foreach (string factor in factorSet)
                {
                    AFactor aFactor = DiscoveryApi.GetFactor(factor);
                    // An unknown factor name makes the set incomplete instead of throwing.
                    if (aFactor == null)
                    {
                        setComplete = false;
                        break;
                    }
                    if (!await aFactor.IsFactorEnrolled())
                    {
                        setComplete = false;
                        break;
                    }
                }
                if (setComplete)
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Removes any factor sets that are not possible given policy of either the secure or the soft
        /// instance of a factor but not both. Only factor sets with the secure or the soft instance,
        /// but not the enrolled one, are removed.
        /// 
        /// This can occur when an action is set for both the soft and the secure instance in policy.
        /// Also, if a user has enrolled the soft instance to make the factor set complete, we don't want
        /// to show the status of the action as All that includes the secure instance.
        /// </summary>
        private async Task<string[][]> removeNotRelevantFactorInstances(string[][] sets, string secureFactorName, string softFactorName)
        {
            // Sets come back unchanged unless both instances are attached to this action.
            if (!_factors.ContainsKey(secureFactorName) || !_factors.ContainsKey(softFactorName))
            {
                return sets;
            }
            AFactor secureFactor = _factors[secureFactorName];
            AFactor softFactor = _factors[softFactorName];
            bool isSecureFactorEnrolled = await secureFactor.IsFactorEnrolled();
            bool isSoftFactorEnrolled = await softFactor.IsFactorEnrolled();
            // With neither instance enrolled, every set stays possible.
            if (!isSecureFactorEnrolled && !isSoftFactorEnrolled)
            {
                return sets;
            }
            // If both are enrolled, the secure instance wins and sets with only the soft one are
            // dropped.
            string enrolledName = isSecureFactorEnrolled ? secureFactor.EngineName : softFactor.EngineName;
            string otherName = isSecureFactorEnrolled ? softFactor.EngineName : secureFactor.EngineName;
            // Keeps sets that name neither instance or that contain the enrolled one. Example:
            // with SoftFP enrolled, {SecureFP, PIN} is dropped, while {SoftFP, PIN} and {PIN, OTP}
            // stay.
            return sets.Where(fs => fs.All(fact => !fact.Equals(enrolledName) && !fact.Equals(otherName)) || fs.Any(fact => fact.Equals(enrolledName))).ToArray();
        }
    }
}
