/*
 * Reads PTD factor, telemetry, walk-away lock and per-action factor requirement settings from the
 * local machine registry. MfabPolicy turns each named setting into a relative key path and passes
 * it to an IRegistryAccess. RegistryAccess resolves that path under one of two roots taken from
 * assembly attributes, checks the key's "Type" string against the expected storage type, then
 * parses its string "Value". Every lookup failure surfaces as PolicyAccessException, which some
 * MfabPolicy methods turn into a default while others let it reach the caller.
 */
using Microsoft.Win32;
using System;

namespace MfaFactorManagement.Policy
{
    /// <summary>
    /// Thrown by RegistryAccess for a missing key, a wrong or non-string Type, a missing or
    /// non-string Value, or content that cannot be parsed as the requested bool or int.
    /// </summary>
    public class PolicyAccessException : Exception
    {
        public PolicyAccessException(string message) :
            base(message)
        {
        }
    }

    public class MfabPolicy
    {
        /// <summary>
        /// Every lookup goes through this accessor, so any IRegistryAccess implementation can be
        /// supplied in place of the machine registry.
        /// </summary>
        private IRegistryAccess registry;

        public MfabPolicy(IRegistryAccess reg)
        {
            registry = reg;
        }

        /// <summary>
        /// No default here: a missing or malformed setting throws PolicyAccessException to the
        /// caller.
        /// </summary>
        public int Factor_PtdFactor_Decl_MinDigits()
        {
            return this.registry.GetIntValue("Factor_PtdFactor_Decl\\MinDigits");
        }

        public bool Telemetry_Enabled()
        {
            return this.registry.GetBoolValue("Telemetry\\Enabled");
        }

        public int Factor_PtdFactor_Decl_MinUnique()
        {
            return this.registry.GetIntValue("Factor_PtdFactor_Decl\\MinUnique");
        }

        /// <summary>
        /// This reads under the client root rather than the base root. A missing or malformed key
        /// keeps the default of 1, so the result is false; only a stored value of 2 gives true.
        /// Exceptions other than PolicyAccessException still propagate.
        /// </summary>
        public bool IsProfileEditorPolicy()
        {
            int policyType = 1;
            try
            {
                policyType = this.registry.GetIntValue("Policy Type\\Type", true);
            }
            catch (PolicyAccessException)
            {
                Diagnostics.Log("Policy", Diagnostics.Severity.DEBUG, "Policy type registry key doesn't exist");
            }
            return policyType == 2;
        }

        public enum NetworkLocation
        {
            InsideNetwork, OutsideNetwork
        }

        public enum FactorRequirement
        {
            /// <summary>
            /// The numbers match the integers stored in the registry, which FactorPolicy maps
            /// explicitly.
            /// </summary>
            NotRequired = 0, Required = 1, Optional = 2
        }

        public FactorRequirement FactorPolicy(string action, NetworkLocation location, string factor)
        {
            // Example: action "windows_logon", InsideNetwork and factor "PinFactor" give the key
            // "windows_logon\InsideNetwork_PinFactor".
            string key = action + "\\" + ((location == NetworkLocation.InsideNetwork) ? "InsideNetwork_" : "OutsideNetwork_") + factor;

            FactorRequirement result = FactorRequirement.NotRequired;
            try
            {
                // Any stored value other than 1 or 2 maps to NotRequired. The catch takes every
                // exception type, so an unreadable policy also yields NotRequired after logging.
                switch (registry.GetIntValue(key))
                {
                    case 1: result = FactorRequirement.Required; break;
                    case 2: result = FactorRequirement.Optional; break;
                    default: break; // Not Required
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Log("Policy", Diagnostics.Severity.FAILURE, "Could not get policy for action " + action + ", factor " + factor + ": " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Check if a given factor is defined in an action policy for a given network location
        /// </summary>
        /// <param name="action">Policy action, e.g. windows_logon</param>
        /// <param name="location">Inside or outside network</param>
        /// <param name="factor">Factor, e.g. SmartCardEnrollFactor</param>
        /// <returns></returns>
        public bool IsFactorPolicyInNetworkLocation(string action, NetworkLocation location, string factor)
        {
            // Builds the same key as FactorPolicy, so this returns true exactly when FactorPolicy
            // would return Required or Optional.
            string key = action + "\\" + ((location == NetworkLocation.InsideNetwork) ? "InsideNetwork_" : "OutsideNetwork_") + factor;
            try
            {
                int value = registry.GetIntValue(key);
                if (value == 1 || value == 2)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
              Diagnostics.Log("Policy", Diagnostics.Severity.FAILURE, "Could not get policy for action " + action + ", factor " + factor + ": " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A missing or malformed value gives false; other exception types still propagate.
        /// </summary>
        public bool ActionUsesSeparateAmtFactors(string action)
        {
            try
            {
                return registry.GetBoolValue(action + "\\UseExternalProfile");
            }
            catch (PolicyAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Throws PolicyAccessException when the setting is absent or is not "True" or "False".
        /// </summary>
        public bool WalkAwayLock_Enabled()
        {
            return registry.GetBoolValue("WalkAwayLock\\Enabled");
        }

        public int WalkAwayLock_TimeTolerance()
        {
            return registry.GetIntValue("WalkAwayLock\\TimeTolerance");
        }
    }

    /// <summary>
    /// This is an abstraction for the machine registry.
    /// Accessor methods throw PolicyAccessException when policies are not found or have an unexpected format.
    /// </summary>
    public class RegistryAccess : IRegistryAccess
    {
        private readonly string MFAB_BASE_KEY;
        private readonly string MFAB_CLIENTBASE_KEY;

        public RegistryAccess()
        {
            // Both roots come from attributes on the executing assembly. Each attribute must be
            // present, or dereferencing the null result of the as-cast throws during construction.
            MFAB_BASE_KEY = (System.Attribute.GetCustomAttribute(
                System.Reflection.Assembly.GetExecutingAssembly(),
                typeof(AssemblyRegPolicyRootAttribute), false) as
                AssemblyRegPolicyRootAttribute).RegPolicyRoot;

            MFAB_CLIENTBASE_KEY = (System.Attribute.GetCustomAttribute(
                System.Reflection.Assembly.GetExecutingAssembly(),
                typeof(AssemblyRegClientRootAttribute), false) as
                AssemblyRegClientRootAttribute).RegClientRoot;
        }

        /// <summary>
        /// Opens the key under HKEY_LOCAL_MACHINE and checks it in a fixed order: the key exists,
        /// Type is a string equal to storageType, and Value exists and is a string. Each failed
        /// check throws PolicyAccessException.
        /// </summary>
        private string GetValue(string key, string storageType)
        {
            RegistryKey policy = Registry.LocalMachine.OpenSubKey(key);
            if (policy == null)
            {
                throw new PolicyAccessException("Registry key " + key + " does not exist");
            }

            var type = policy.GetValue("Type");
            if (!(type is String))
            {
                throw new PolicyAccessException("Registry value " + key + "\\Type is not a string value");
            }
            // String.CompareTo is case-sensitive, so a Type that differs only in letter case is
            // rejected.
            if (((string)type).CompareTo(storageType) != 0)
            {
                throw new PolicyAccessException("Registry key " + key +
                                                " is not the correct type (STORAGE_TYPE_INT expected)");
            }

            var value = policy.GetValue("Value");
            if (value == null)
            {
                throw new PolicyAccessException("Registry key " + key + ": value not found");
            }
            if (!(value is String))
            {
                throw new PolicyAccessException("Registry value " + key + "\\Value is not a REG_SZ value");
            }
            return (string)value;
        }

        public bool GetBoolValue(string keyName)
        {
            // Boolean settings are always resolved under the base root.
            var key = this.MFAB_BASE_KEY + "\\" + keyName;
            var v = GetValue(key, "STORAGE_TYPE_BOOL");
            // Only the exact strings "True" and "False" are accepted; values such as "true" or "1"
            // throw.
            if (v.CompareTo("True") == 0)
            {
                return true;
            }

            if (v.CompareTo("False") == 0)
            {
                return false;
            }

            throw new PolicyAccessException("Registry value " + key + "\\Value is not \"True\" or \"False\"");
        }

        public int GetIntValue(string keyName, bool useClientBase = false)
        {
            // Example: IsProfileEditorPolicy passes "Policy Type\Type" with useClientBase true, so
            // that path is appended to the client root instead of the base root.
            var key = (useClientBase ? MFAB_CLIENTBASE_KEY : MFAB_BASE_KEY) + "\\" + keyName;
            string v = GetValue(key, "STORAGE_TYPE_INT");
            try
            {
                // Int32.Parse accepts surrounding whitespace and a sign. Non-numeric or
                // out-of-range text becomes a PolicyAccessException, and the original exception is
                // dropped.
                return Int32.Parse(v);
            }
            catch
            {
                throw new PolicyAccessException("Cannot convert the value in registry key " + key +
                                                " to an integer");
            }
        }

        /// <summary>
        /// Gets values that do not start with the server storage type prefix.
        /// </summary>
        /// <param name="keyName">Subkey in the MFAB extension policy.</param>
        /// <returns>The value of the key</returns>
        public bool GetNormalBoolValue(string keyName)
        {
            // Unlike GetBoolValue, this reads a named value directly on the client root key, with
            // no Type/Value pair and no storage-type check.
            var policyKey = MFAB_CLIENTBASE_KEY;
            var policy = Registry.LocalMachine.OpenSubKey(policyKey);
            if (policy == null)
            {
                throw new PolicyAccessException("Registry key " + policyKey + " does not exist");
            }

            // The as-cast makes an absent value and a non-string value both null, so both take the
            // same error path.
            string v = policy.GetValue(keyName) as string;
            if (v == null)
            {
                throw new PolicyAccessException("Registry value " + keyName +
                                                " is not a string value or is empty");
            }

            if (v.CompareTo("True") == 0)
            {
                return true;
            }

            if (v.CompareTo("False") == 0)
            {
                return false;
            }

            throw new PolicyAccessException("Registry value " + keyName + "\\Value is not \"True\" or \"False\"");
        }

    }
}
