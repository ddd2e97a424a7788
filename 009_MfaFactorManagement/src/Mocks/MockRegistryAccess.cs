/*
 * Simulates policy registry reads with a static dictionary of nullable ints keyed by
 * "subkey\value" paths. GetInstance creates one shared instance, and its constructor seeds a
 * default policy set while the table is empty. GetInstance can then swap in a caller's table. Each
 * Set method builds a small group of keys and folds it into the table through Merge, which adds
 * missing keys and overwrites existing ones only when asked. GetBoolValue and GetIntValue read the
 * table and throw ArgumentException for an absent key; GetIntValue also throws for a key stored as
 * null.
 */
using System;
using System.Collections.Generic;
using MfaFactorManagement.Policy;

namespace MfaFactorManagement.Mocks
{
    public class MockRegistryAccess : IRegistryAccess
    {
        /// <summary>
        /// Static and shared by every caller. It starts empty so that the constructor's count check
        /// seeds the defaults on first use.
        /// </summary>
        private static Dictionary<string, int?> _registryDB = new Dictionary<string, int?>();

        private static MockRegistryAccess _instance;
        private MockRegistryAccess()
        {
            // Seeds only an empty table. The defaults set most inside-network factors to 2 and
            // outside-network factors to 0.
            if (_registryDB == null || _registryDB.Count == 0)
            {
                _registryDB = new Dictionary<string, int?>
                    {
                        {@"Policy Type\Type", 1},
                        {@"General_Management\Enabled", 1},
                        {@"OSLogin\Enabled", 1},
                        {@"VPNLogin\Enabled", 1},
                        {@"WalkAwayLock\Enabled", 0},
                        {@"Factor_PtdFactor_Decl\MinDigits", 4},
                        {@"Factor_PtdFactor_Decl\MinUnique", 4},
                        {@"Telemetry\Enabled", 1},
                        {@"Factor_PtdFactor_Decl\MaxDeferment", 3},
                        {@"Factor_SecureBT\MaxDeferment", 3},
                        {@"OSLogin\InsideNetwork_SecureBT", 2},
                        {@"OSLogin\InsideNetwork_PtdFactor_Decl", 2},
                        {@"OSLogin\InsideNetwork_AMTLocation", 2},
                        {@"OSLogin\InsideNetwork_SecureFP", 2},
                        {@"OSLogin\InsideNetwork_SoftFP", 2},
                        {@"OSLogin\UseExternalProfile", 0},
                        {@"OSLogin\OutsideNetwork_SecureBT", 0},
                        {@"OSLogin\OutsideNetwork_PtdFactor_Decl", 0},
                        {@"OSLogin\OutsideNetwork_AMTLocation", 0},
                        {@"OSLogin\OutsideNetwork_SecureFP", 0},
                        {@"OSLogin\OutsideNetwork_SoftFP", 0},
                        {@"VPNLogin\InsideNetwork_SecureBT", 2},
                        {@"VPNLogin\InsideNetwork_PtdFactor_Decl", 2},
                        {@"VPNLogin\InsideNetwork_AMTLocation", 2},
                        {@"VPNLogin\InsideNetwork_SecureFP", 2},
                        {@"VPNLogin\InsideNetwork_SoftFP", 2},
                        {@"VPNLogin\UseExternalProfile", 0},
                        {@"VPNLogin\OutsideNetwork_SecureBT", 0},
                        {@"VPNLogin\OutsideNetwork_PtdFactor_Decl", 0},
                        {@"VPNLogin\OutsideNetwork_AMTLocation", 0},
                        {@"VPNLogin\OutsideNetwork_SecureFP", 0},
                        {@"VPNLogin\OutsideNetwork_SoftFP", 0},
                        {@"VPNLogin\UnattendedVPNSetup", 0},
                        {@"OSAuth_WalkAwayLock\Enabled", 0},
                        {@"OSAuth_WalkAwayLock\Proximity", 0},
                        {@"OSAuth_WalkAwayLock\TimeTolerance", 5},
                    };
            }
        }

        /// <summary>
        /// The instance is built before the caller's table is assigned, so the defaults never
        /// overwrite it. The supplied dictionary is stored by reference, so later Set calls modify
        /// the caller's own dictionary.
        /// </summary>
        public static MockRegistryAccess GetInstance(Dictionary<string, int?> registryDB = null)
        {
            if (_instance == null)
            {
                _instance = new MockRegistryAccess();
            }

            if (registryDB != null)
            {
                _registryDB = registryDB;
            }

            return _instance;
        }

        /// <summary>
        /// Mutates target in place and returns it. With source {A:1, B:2} and target {A:5}, the
        /// result is {A:5, B:2} when overwrite is false and {A:1, B:2} when it is true. Null values
        /// are copied as they are.
        /// </summary>
        private static Dictionary<string, int?> Merge(Dictionary<string, int?> source, Dictionary<string, int?> target, bool overwriteTargetWhenDuplicateKey)
        {
            foreach (var sourceEntry in source)
            {
                if (target.ContainsKey(sourceEntry.Key))
                {
                    if (overwriteTargetWhenDuplicateKey)
                    {
                        target[sourceEntry.Key] = source[sourceEntry.Key];
                    }
                }
                else
                {
                    // Throws if source holds a null key, but otherwise always succeeds because the
                    // key was just checked as absent.
                    target.Add(sourceEntry.Key, sourceEntry.Value);
                }
            }

            return target;
        }

        /// <summary>
        /// Without overwrite, seeded keys keep their values: SetMinimumRequiredKeys(false) on the
        /// default table leaves OSLogin\Enabled at 1.
        /// </summary>
        public void SetMinimumRequiredKeys(bool isEnabled, bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
                {
                    {@"General_Management\Enabled", isEnabled ? 1 : 0},
                    {@"OSLogin\Enabled", isEnabled ? 1 : 0},
                    {@"VPNLogin\Enabled", isEnabled ? 1 : 0},
                    {@"WalkAwayLock\Enabled", isEnabled ? 1 : 0},
                    {@"Factor_PtdFactor_Decl\MinDigits", 4},
                    {@"Factor_PtdFactor_Decl\MinUnique", 4}
                }, _registryDB, overwriteAnyExisingValues);
        }

        public void SetSecureBluetooth(bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
                {
                    {@"Factor_SecureBT\MaxDeferment", 3}
                }, _registryDB, overwriteAnyExisingValues);
        }

        /// <summary>
        /// MinDigits and MinUnique also appear in SetMinimumRequiredKeys, so whichever call runs
        /// first decides their values unless overwrite is true.
        /// </summary>
        public void SetSecurePin(bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
                {
                    {@"Factor_PtdFactor_Decl\MaxDeferment", 3},
                    { @"Factor_PtdFactor_Decl\MinDigits", 4 },
                    { @"Factor_PtdFactor_Decl\MinUnique", 4 },
                }, _registryDB, overwriteAnyExisingValues);
        }

        /// <summary>
        /// Sets every OSLogin factor entry to 0, but without overwrite the seeded inside-network
        /// values of 2 stay in place.
        /// </summary>
        public void SetOSAuthPolicy(bool isEnabled, bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
                {
                        {@"OSLogin\Enabled", isEnabled ? 1 : 0},
                        {@"OSLogin\InsideNetwork_SecureBT", 0},
                        {@"OSLogin\InsideNetwork_PtdFactor_Decl", 0},
                        {@"OSLogin\InsideNetwork_AMTLocation", 0},
                        {@"OSLogin\InsideNetwork_SecureFP", 0},
                        {@"OSLogin\InsideNetwork_SoftFP", 0},
                        {@"OSLogin\UseExternalProfile", 0},
                        {@"OSLogin\OutsideNetwork_SecureBT", 0},
                        {@"OSLogin\OutsideNetwork_PtdFactor_Decl", 0},
                        {@"OSLogin\OutsideNetwork_AMTLocation", 0},
                        {@"OSLogin\OutsideNetwork_SecureFP", 0},
                        {@"OSLogin\OutsideNetwork_SoftFP", 0}
                }, _registryDB, overwriteAnyExisingValues);
        }

        /// <summary>
        /// Proximity follows isEnabled, while TimeTolerance is 5 either way.
        /// </summary>
        public void SetWalkAwayLock(bool isEnabled, bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
                {
                    {@"WalkAwayLock\Enabled", isEnabled ? 1 : 0},
                    {@"OSAuth_WalkAwayLock\Enabled", isEnabled ? 1 : 0},
                    {@"OSAuth_WalkAwayLock\Proximity", isEnabled ? 1 : 0},
                    {@"OSAuth_WalkAwayLock\TimeTolerance", 5}
                }, _registryDB, overwriteAnyExisingValues);
        }

        /// <summary>
        /// These keys are not among the defaults, so they are added even when overwrite is false.
        /// </summary>
        public void SetStoredOSCredentials(bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
                {
                    {@"OSAuth_StoredOSCredentials\MaxValidityHours", 24},
                    {@"OSAuth_StoredOSCredentials\MaxValidityHoursWhenLocked", 24},
                    {@"OSAuth_StoredOSCredentials\IsPasswordRequestOnRestart", 0}
                }, _registryDB, overwriteAnyExisingValues);
        }

        /// <summary>
        /// Only SecureFP and SoftFP get 2 inside the network. UnattendedVPNSetup becomes 1 only if
        /// the key is missing or overwrite is true, because the defaults hold 0.
        /// </summary>
        public void SetVPNAuthenticationPolicy(bool isEnabled, bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
                {
                    {@"VPNLogin\Enabled", isEnabled ? 1 : 0},
                    {@"VPNLogin\InsideNetwork_SecureBT", 0},
                    {@"VPNLogin\InsideNetwork_PtdFactor_Decl", 0},
                    {@"VPNLogin\InsideNetwork_SecureFP", 2},
                    {@"VPNLogin\InsideNetwork_SoftFP", 2},
                    {@"VPNLogin\InsideNetwork_AMTLocation", 0},
                    {@"VPNLogin\UnattendedVPNSetup", 1},
                    {@"VPNLogin\UseExternalProfile", 0}
                }, _registryDB, overwriteAnyExisingValues);
        }

        public void SetTelemetryPolicy(bool isEnabled, bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
                        {
                            {@"Telemetry\Enabled", isEnabled ? 1 : 0},
                        }, _registryDB, overwriteAnyExisingValues);
        }

        /// <summary>
        /// Stores null values, so GetIntValue throws for these keys and GetBoolValue returns false.
        /// </summary>
        public void SetInternalSettingsPolicy(bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
            {
                    { @"General_Keys\AdministrativeCredential", null},
                    { @"General_Keys\AdministrativeCredentialThumbprint", null },
            }, _registryDB, overwriteAnyExisingValues);
        }

        public void SetCompiledPolicy(bool overwriteAnyExisingValues = false)
        {
            _registryDB = Merge(new Dictionary<string, int?>
            {
                    { @"CompiledPolicy\General_CompiledPolicy", null}
            }, _registryDB, overwriteAnyExisingValues);
        }

        /// <summary>
        /// The nullable value is boxed, so a nonzero value gives true, while both 0 and null give
        /// false.
        /// </summary>
        public bool GetBoolValue(string keyName)
        {
            if (_registryDB.ContainsKey(keyName))
            {
                return Convert.ToBoolean(_registryDB[keyName]);
            }
            throw new ArgumentException($"{keyName} key is not set");
        }

        /// <summary>
        /// Reports a key stored as null the same way as a missing key, with the same "not set"
        /// message.
        /// </summary>
        public int GetIntValue(string keyName, bool useClientBase = false)
        {
            if (_registryDB.ContainsKey(keyName))
            {
                if (_registryDB[keyName] != null)
                {
                    return (int)_registryDB[keyName];
                }
            }
            throw new ArgumentException($"{keyName} key is not set");
        }
    }
}
