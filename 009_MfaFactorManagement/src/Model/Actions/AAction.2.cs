using System.Windows.Media.Imaging;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Log;
using System;
using MfaFactorManagement.Model.Factors;
using System.Collections.Generic;
using MfaFactorManagement.Policy;
using MfaFactorManagement.Model.FactorStatus;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MfaFactorManagement.Model.Actions
{
    /// <summary>
    /// An action is a sign-in action together with the factors registered for it and the policy
    /// factor sets read from the adapter.
    /// </summary>
    public abstract class AAction
    {
        private Dictionary<string, AFactor> _factors = new Dictionary<string, AFactor>();
        private PolicyActionFactorsData _policyActionFactorsData = null;

        public abstract BitmapImage Icon { get; }

        public abstract string EngineName { get; }

        public abstract string LocalizedName { get; }

        /// <summary>
        /// Each action instance builds its own policy reader.
        /// </summary>
        protected MfabPolicy policy = new MfabPolicy(new RegistryAccess());

        private IDiscoveryApi DiscoveryApi
        {
            get { return (MfaFactorManagement.Model.DiscoveryApi.GetInstance()); }
        }

        // always enabled action
        public bool Enabled
        {
            get { return (true); }
        }

        /*
         * An action with properties[][key="IS_MANAGED" and value="true"]
         *  means that it the GPO is controlling the behavior
         */
        public async Task<bool> IsManaged()
        {
            // Cached policy data is used, so later changes are not seen by this instance.
            PolicyActionFactorsData data = await PolicyActionFactorsData();

            /* When the action is not managed, the 
             * enrollment data will contain a null properties
             */
            if (data.properties == null)
            {
                return (false);
            }

            // Each property is a key/value pair, with the key at [0] and the value at [1].
            foreach (string[] property in data.properties)
            {
                if (property[0] == "IS_MANAGED" && property[1] == "true")
                {
                    return (true);
                }
            }

            return (false);
        }

        /*
         * Normally, don't show the action name for
         * both walkaway lock and wall approach action.
         * They are like mirror images of each other
         */
        public virtual bool Shown
        {
            get
            {
                return (true);
            }
        }

        public void AddFactor(AFactor factor)
        {
            // Keyed by engine name, so adding a second factor with the same name replaces the
            // first.
            _factors[factor.EngineName] = factor;
        }

        /// <summary>
        /// Get the factor sets for an action
        /// </summary>
        /// <returns></returns>
        public async Task<PolicyActionFactorsData> PolicyActionFactorsData()
        {
            // A null result from the adapter is not cached, so the next call queries the adapter
            // again.
            if (_policyActionFactorsData == null)
            {
                _policyActionFactorsData = await DiscoveryApi.GetPolicyActionFactorsDataFromAdapter(EngineName);
            }

            return (_policyActionFactorsData);
        }

        public ActionCertificateStatus ActionCertificateStatus
        {
            get
            {
                // Each read builds a new status and rereads the registry.
                return (new ActionCertificateStatus(EngineName));
            }
        }

        public List<AFactor> Factors
        {
            get
            {
                return (_factors.Values.ToList() );
            }
        }

        public int ListOrder
        {
            get;
            set;
        }
        
        /// <summary>
        /// Returns the number of completely enrolled factor sets
        /// </summary>
        /// <param name="sets"></param>
        /// <returns></returns>
        private async Task<int> CompletelyEnrolledFactorSetCount(string[][] sets)
        {
            int count = 0;

            // A set counts only if every factor in it is known to DiscoveryApi and enrolled. An
            // empty set counts as complete.
            foreach (string[] fs in sets)
            {
                bool setComplete = true;

                foreach (string f in fs)
                {
                    AFactor factor = DiscoveryApi.GetFactor(f);
                    if (factor == null)
                    {
                        setComplete = false;
                        break;
                    }

                    if (! await factor.IsFactorEnrolled())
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

            return (count);
        }

        /// <summary>
        /// When one of a secure/soft pair is enrolled, this drops sets that use only the other one.
        /// For example, with SoftFP enrolled, {SecureFP,PIN} is removed, while {SoftFP,PIN} and
        /// {PIN} remain. If either factor is not registered on this action, or neither is enrolled,
        /// the sets are returned unchanged.
        /// </summary>
        private async Task<string[][]> removeNotRelevantFactorInstances(string[][] sets, string secureFactorName, string softFactorName)
        {
            if (!_factors.ContainsKey(secureFactorName) ||
                !_factors.ContainsKey(softFactorName))
            {
                return (sets);
            }

            AFactor secureFactor = _factors[secureFactorName];
            AFactor softFactor = _factors[softFactorName];

            bool enrolledSecureFactorExists = await secureFactor.IsFactorEnrolled();
            bool enrolledSoftFactorExists = await softFactor.IsFactorEnrolled();
            if (!enrolledSecureFactorExists &&
                !enrolledSoftFactorExists)
            {
                return (sets);
            }

            // The secure factor wins if both are enrolled.
            string enrolledName = enrolledSecureFactorExists ? secureFactor.EngineName : softFactor.EngineName;
            string otherName = enrolledSecureFactorExists ? softFactor.EngineName : secureFactor.EngineName;

            // Keep a factor set if:
            // - All factors of the factor set are not either secure factor or soft factor
            // - A factor of the factor set is the enrolled factor
            return (sets.Where((fs) =>
                fs.All(fact => !fact.Equals(enrolledName) && !fact.Equals(otherName)) ||
                fs.Any(fact => fact.Equals(enrolledName)) ).ToArray()
            );
        }

        // Special case - remove factor instances that contravene the
        //  fingerprint and Bluetooth policies. This is done here because where we read the factor set,
        //  no factors are implemented yet.
        // We re-read the factor sets because they could contain multiple instances of the same
        //  engine name that our policy reader isn't aware of.
        public async Task<ActionStatus> GetStatus()
        {
            PolicyActionFactorsData policyActionFactorsData = await PolicyActionFactorsData();

            string[][] sets = await removeNotRelevantFactorInstances(
                policyActionFactorsData.sets, "SecureFP", "SoftFP");
            sets = await removeNotRelevantFactorInstances(
                sets, BluetoothFactor.SecureEngineName, BluetoothFactor.SoftEngineName);
            
            // An action with no sets left after filtering is treated as an error, not as
            // NotEnough.
            bool hasFactorSets = sets.Any();
            if (!hasFactorSets)
            {
                throw new ArgumentException(
                    String.Format("{0} does not have any factor sets", EngineName));
            }
            Diagnostics.Log(
                "DiscoveryApi", Diagnostics.Severity.INFO,
                String.Format("{0} action {1} factor sets", EngineName, hasFactorSets ? "HAS" : "DOES NOT HAVE"));

            /* Number of complete and implemented (known) enrolled factors in all factor sets */
            int completelyEnrolledFactorSetCount = await CompletelyEnrolledFactorSetCount(sets);
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                String.Format("{0} completely enrolled factor set{1} for action {2}",
                    completelyEnrolledFactorSetCount, completelyEnrolledFactorSetCount == 1 ? "" : "s",
                    EngineName));
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                String.Format("{0} factor set{1} for action {2}",
                    sets.Length, (sets.Length == 1 ? "" : "s"),
                    EngineName));

            if (completelyEnrolledFactorSetCount == 0)
            {
                return (ActionStatus.NotEnough);
            }
            else if (completelyEnrolledFactorSetCount == sets.Length)
            {
                return (ActionStatus.All);
            }

            return (ActionStatus.Enough);
        }

        public virtual UIElement AdditionalInfoControl
        {
            get
            {
                return (null);
            }
        }
    }
}
