namespace MfaFactorManagement.Policy
{
	/**
 * A class to handle the MFA Broker's policy
 */
    public class MfabPolicy
    {
        // Defines the possible policy values
        public enum FactorRequirement
        {
            /// <summary>
            /// These numbers match the raw registry values that FactorPolicy maps, but changing
            /// them does not change that mapping.
            /// </summary>
            NotRequired = 0,
            Required    = 1,
            Optional    = 2
        };

        public enum NetworkLocation
        {
            InsideNetwork = 0,
            OutsideNetwork = 1,
        };

        private IRegistryAccess registry;
        public MfabPolicy(IRegistryAccess reg)
        {
            registry = reg;
        }

        // Returns true if the registry is configured to enable telemetry
        public bool Telemetry_Enabled()
        {
            // No catch here, so a read failure reaches the caller, as in the walk-away lock
            // getters.
            return registry.GetBoolValue("Telemetry\\Enabled");
        }

        // Check whether this is a profile editor policy
        public bool IsProfileEditorPolicy()
        {
            // Default used when the key is missing, so only an explicit 2 marks a profile editor
            // policy.
            int policyType = 1;
            try
            {
                policyType = registry.GetIntValue("Policy Type\\Type", true);
            }
            catch (PolicyAccessException)
            {
                Diagnostics.Log("Policy", Diagnostics.Severity.DEBUG, "Policy type registry key doesn't exist");
            }

            return policyType == 2;
        }

        // This function handles reading the policy value and
        // returning the factor requirement
        public FactorRequirement FactorPolicy(string action, NetworkLocation location, string factor)
        {
            // For example, action "Logon", OutsideNetwork and factor "Pin" read the key
            // "Logon\OutsideNetwork_Pin".
            string locationStr = (location == NetworkLocation.InsideNetwork ? "InsideNetwork_" : "OutsideNetwork_");

            // Compose the registry key name from the action, location and factor.
            string keyName = action + "\\" + locationStr + factor;

            // Get the value from the registry
            try
            {
                int value = registry.GetIntValue(keyName, false);
                // Any value other than 1 or 2, including 0, falls through to NotRequired.
                switch (value)
                {
                    // Map the registry value to our policy enum
                    case 1:
                        return FactorRequirement.Required;
                    case 2:
                        return FactorRequirement.Optional;
                }
            }
            catch (System.Exception e)
            {
                // Any read failure is logged and treated as NotRequired rather than rethrown.
                Diagnostics.Log("Policy", Diagnostics.Severity.FAILURE, "Could not get policy for action " + action + ", factor " + factor + ": " + e.Message);
            }

            // Default value if none is specified
            return FactorRequirement.NotRequired;
        }

        // This function handles reading the policy value and
        // checks whether the factor is required
        public bool IsFactorPolicyInNetworkLocation(string action, NetworkLocation location, string factor)
        {
            string locationStr = (location == NetworkLocation.InsideNetwork ? "InsideNetwork_" : "OutsideNetwork_");

            // Compose the registry key name from the action, location and factor.
            string keyName = action + "\\" + locationStr + factor;

            // Get the value from the registry
            try
            {
                int value = registry.GetIntValue(keyName, false);
                // Required and Optional both count here, so keep this in step with the mapping in
                // FactorPolicy.
                if (value == 1 || value == 2)
                    return true;
            }
            catch (System.Exception e)
            {
                Diagnostics.Log("Policy", Diagnostics.Severity.FAILURE, "Could not get policy for action " + action + ", factor " + factor + ": " + e.Message);
            }

            // Default value if none is specified
            return false;
        }

        // This function checks the registry to see if the amt factors are
        // to be pulled from the external\amt registry keys instead of the
        // usual amt key.
        public bool ActionUsesSeparateAmtFactors(string action)
        {
            try
            {
                // Only PolicyAccessException becomes false, and other exceptions reach the caller.
                return registry.GetBoolValue(action + "\\" + "UseExternalProfile");
            }
            catch (PolicyAccessException)
            {
                return false;
            }
        }


        // Functions related to the walk away lock
        public bool WalkAwayLock_Enabled()
        {
            return registry.GetBoolValue("WalkAwayLock\\Enabled");
        }

        public int WalkAwayLock_TimeTolerance()
        {
            return registry.GetIntValue("WalkAwayLock\\TimeTolerance", false);
        }
    }
}
