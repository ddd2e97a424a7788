/*
 * Builds and caches the factor and action models for the current Windows user from adapter data,
 * and passes per-factor enrollment and per-action policy queries to the adapter.
 * PopulateFactorsAndActions runs under a one-slot semaphore and fills FactorCache and ActionCache
 * through GetFactorsFromAdapter. That method turns each FactorData into an AFactor, resolves its
 * action names into shared AAction objects, then links every action back to the factors that name
 * it. GetFactor, FactorsFromPolicy, ActionsFromPolicy and ClearFactorEnrollmentData read those
 * caches, so they rely on population having run first. Nested Fake classes hold in-memory per-user
 * data, and their action objects follow the same ExecuteAsync-then-getter order used with the
 * adapter actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Model.Actions;
using MfaFactorManagement.Model.Factors;
using Action = GALDEZO.MFA.Adapter.Action;

namespace MfaFactorManagement.Model
{
    /// <summary>
    /// Reached only through GetInstance, so the factor and action caches below belong to one
    /// process-wide object.
    /// </summary>
    internal class DiscoveryApi : IDiscoveryApi
    {
// Thread safe singleton
        private static readonly object _locker = new object();

        /// <summary>
        /// An initial count of one lets only one PopulateFactorsAndActions call run its
        /// check-and-fill at a time; being static, it guards the single shared instance.
        /// </summary>
        private static SemaphoreSlim _populateFactorDataSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Captured once when the type is initialized, so every adapter request made here uses the
        /// identity the process had at that moment, not one set later by impersonation.
        /// </summary>
        private static readonly SecurityIdentifier _currentUser = WindowsIdentity.GetCurrent().User;

        /// <summary>
        /// Holds dictionaries keyed by the user SID string: all factors for the user, the policy
        /// for each action name, and enrollment data for each factor name. Only the current user's
        /// entries are filled.
        /// </summary>
        private class FakeAdapterData
        {
            /// <summary>
            /// This SID string is the only user key the dictionaries are given, so lookups for any
            /// other user fall through to the getters' empty results.
            /// </summary>
            private static readonly string _currentUser = WindowsIdentity.GetCurrent().User.Value;

            /// <summary>
            /// The first three action names match built-in cases in ActionsFromActionNames; the
            /// custom names below fall to its default branch.
            /// </summary>
            private const string OSLOGIN = "OSLogin";
            private const string VPNLOGIN = "VPNLogin";
            private const string WALKAWAYLOCK = "WalkAwayLock";
            private const string CUSTOM_ACTION_1 = "Custom action 1";
            private const string CUSTOM_ACTION_2 = "Custom action 2";
            private const string CUSTOM_ACTION_3 = "Custom action 3";

            private const string CUSTOM_ACTION_4 = "Custom action 4";

            /// <summary>
            /// Factor declaration names; each string matches a case in FactorFromFactorData's
            /// switch.
            /// </summary>
            private const string PBT = "SecureBT";
            private const string SBT = "SoftBT";
            private const string PIN = "PtdFactor_Decl";
            private const string AMT = "AMTLocation";
            private const string PFP = "SecureFP";
            private const string SFP = "SoftFP";
            private const string FC = "Face";

            /// <summary>
            /// Created by GetInstance on first use and then reused, so every Fake action reads the
            /// same dictionaries.
            /// </summary>
            private static FakeAdapterData _instance;

            public Dictionary<string, PolicyFactorsData> FactorsData { get; private set; }

            /// <summary>
            /// Outer key is the user SID string, inner key the action name.
            /// </summary>
            public Dictionary<string, Dictionary<string, PolicyActionFactorsData>> PolicyActionFactorsData;
            /// <summary>
            /// Outer key is the user SID string, inner key the factor declaration name.
            /// </summary>
            public Dictionary<string, Dictionary<string, FactorEnrollmentData>> FactorsEnrollmentData;

            private FakeAdapterData()
            {
                // Two factors for the current user: SecureFP is enrolled and offered for OSLogin
                // and Custom action 1, while the PIN declaration is supported but not enrolled and
                // is offered for OSLogin, VPNLogin and Custom action 2.
                FactorsData = new Dictionary<string, PolicyFactorsData>()
                {
                    {
                        _currentUser,
                        new PolicyFactorsData()
                        {
                            user = _currentUser,
                            version = 1,
                            factors = new[]
                            {
                                new FactorData
                                {
                                    factorDeclarationName = PFP,
                                    factorDefinitionName = PFP,
                                    isEnrolled = true,
                                    isSupported = true,
                                    actionName = new[] { OSLOGIN, CUSTOM_ACTION_1 }
                                },
                                new FactorData
                                {
                                    factorDeclarationName = PIN,
                                    factorDefinitionName = PIN,
                                    isEnrolled = false,
                                    isSupported = true,
                                    actionName = new[] { OSLOGIN, VPNLOGIN, CUSTOM_ACTION_2 }
                                }
                            }
                        }
                    }
                };

                // Must be built after FactorsData, because each entry filters the current user's
                // factors by whether their actionName contains the action. Traced: OSLogin gets
                // both factors, VPNLogin and Custom action 2 get only the PIN factor, and Custom
                // action 1 gets only SecureFP. The sets are written separately from that filter,
                // so VPNLogin names AMTLocation and Face although neither is in FactorsData.
                PolicyActionFactorsData = new Dictionary<string, Dictionary<string, PolicyActionFactorsData>>()
                {
                    {
                        _currentUser,
                        new Dictionary<string, PolicyActionFactorsData>()
                        {
                            {
                                OSLOGIN,
                                new PolicyActionFactorsData()
                                {
                                    version = 1,
                                    factors = FactorsData[_currentUser].factors.Where(fd => fd.actionName.Contains(OSLOGIN)).ToArray(),
                                    sets = new[]
                                    {
                                        new[] { PFP },
                                    }
                                }
                            },
                            {
                                VPNLOGIN,
                                new PolicyActionFactorsData()
                                {
                                    version = 1,
                                    factors = FactorsData[_currentUser].factors.Where(fd => fd.actionName.Contains(VPNLOGIN)).ToArray(),
                                    sets = new[]
                                    {
                                        new[] { PIN },
                                        new[] { AMT },
                                        new[] { FC },
                                    }
                                }
                            },
                            {
                                CUSTOM_ACTION_1,
                                new PolicyActionFactorsData()
                                {
                                    version = 1,
                                    factors = FactorsData[_currentUser].factors.Where(fd => fd.actionName.Contains(CUSTOM_ACTION_1)).ToArray(),
                                    sets = new[]
                                    {
                                        new[] { PFP },
                                    }
                                }
                            },
                            {
                                CUSTOM_ACTION_2,
                                new PolicyActionFactorsData()
                                {
                                    version = 1,
                                    factors = FactorsData[_currentUser].factors.Where(fd => fd.actionName.Contains(CUSTOM_ACTION_2)).ToArray(),
                                    sets = new[]
                                    {
                                        new[] { PFP },
                                    }
                                }
                            },
                        }
                    }
                };

                // Enrollment entries exist only for the two Bluetooth declarations, each with a
                // single EnrollmentValidity property; any other factor name gets an empty
                // FactorEnrollmentData from the getter.
                FactorsEnrollmentData = new Dictionary<string, Dictionary<string, FactorEnrollmentData>>
                {
                    {
                        _currentUser,
                        new Dictionary<string, FactorEnrollmentData>
                        {
                            {
                                PBT,
                                new FactorEnrollmentData
                                {
                                    isEnrolled = true,
                                    properties = new[]
                                    {
                                        new FactorEnrollmentProperty
                                        {
                                            key = "EnrollmentValidity",
                                            value = "ALLOWED",
                                        }
                                    }
                                }
                            },
                            {
                                SBT,
                                new FactorEnrollmentData
                                {
                                    isEnrolled = true,
                                    properties = new[]
                                    {
                                        new FactorEnrollmentProperty
                                        {
                                            key = "EnrollmentValidity",
                                            value = "NOT_ALLOWED",
                                        }
                                    }
                                }
                            }
                        }
                    }
                };
            }

            /// <summary>
            /// Builds the data on the first call and returns that same object on later calls.
            /// </summary>
            public static FakeAdapterData GetInstance()
            {
                if (_instance == null)
                {
                    _instance = new FakeAdapterData();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Answers an all-factors query for one user: ExecuteAsync must finish before
        /// getFactorsData returns the stored data. Called earlier, or for a user without an entry,
        /// it returns an empty factor list instead.
        /// </summary>
        private class FakeAllFactorsDataAction : IDisposable
        {
            /// <summary>
            /// Static, so one lock is shared by all instances of this class.
            /// </summary>
            private static readonly object _locker = new object();

            private string _user;
            private PolicyFactorsData _factorsData;
            /// <summary>
            /// Set only by ExecuteAsync; it decides whether the getter may return stored data.
            /// </summary>
            private bool _executeAsyncExecuted = false;

            public FakeAllFactorsDataAction(SecurityIdentifier user)
            {
                _user = user.Value;
            }

            public async Task<int> ExecuteAsync()
            {
                // Waits a random 50 to 149 milliseconds on a thread-pool task (Random.Next
                // excludes the upper bound), then marks the call done and reports result code 0.
                return await Task.Run(async () =>
                {
                    await Task.Delay(new Random().Next(50, 150));
                    _executeAsyncExecuted = true;
                    return 0;
                });

            }

            public PolicyFactorsData getFactorsData()
            {
                // Both conditions are needed: before ExecuteAsync finishes the flag is false, and
                // a user missing from FactorsData would make the indexer throw, so either case
                // takes the empty branch.
                if (_executeAsyncExecuted && FakeAdapterData.GetInstance().FactorsData.ContainsKey(_user))
                {
                    lock (_locker)
                        _factorsData = FakeAdapterData.GetInstance().FactorsData[_user];
                }
                else
                {
                    // The empty result names the process user from the outer field rather than
                    // _user, and its zero-length factors array lets callers iterate without a null
                    // check.
                    _factorsData = new PolicyFactorsData()
                    {
                        factors = new FactorData[0],
                        version = 1,
                        user = _currentUser.Value
                    };
                }
                return _factorsData;
            }

            public void Dispose()
            {
                // Drops the held reference; a later getFactorsData call sets it again.
                _factorsData = null;
            }
        }

        /// <summary>
        /// Same call order for one action's policy: stored data is returned only after ExecuteAsync
        /// and only when both the user and the action name exist; otherwise a new default
        /// PolicyActionFactorsData is returned.
        /// </summary>
        private class FakeFactorsDataAction : IDisposable
        {
            private static readonly object _locker = new object();

            private string _user;
            private string _actionName;
            private PolicyActionFactorsData _policyActionFactorsData;
            private bool _executeAsyncExecuted = false;

            public async Task<int> ExecuteAsync()
            {
                return await Task.Run(async () =>
                {
                    await Task.Delay(new Random().Next(50, 150));
                    _executeAsyncExecuted = true;
                    return 0;
                });
            }

            public FakeFactorsDataAction(string actionName, SecurityIdentifier user)
            {
                _user = user.Value;
                _actionName = actionName;
            }

            public PolicyActionFactorsData getPolicyActionFactorsData()
            {
                // Checked in this order so the double indexer below never reaches a missing key.
                if (_executeAsyncExecuted
                    && DiscoveryApi.FakeAdapterData.GetInstance().PolicyActionFactorsData.ContainsKey(_user)
                    && DiscoveryApi.FakeAdapterData.GetInstance().PolicyActionFactorsData[_user].ContainsKey(_actionName))
                {
                    lock (_locker)
                        _policyActionFactorsData = DiscoveryApi.FakeAdapterData.GetInstance().PolicyActionFactorsData[_user][_actionName];
                }
                else
                {
                    _policyActionFactorsData = new PolicyActionFactorsData();
                }
                return _policyActionFactorsData;
            }

            /// <summary>
            /// Holds nothing to release; it exists so the class can be used in a using block.
            /// </summary>
            public void Dispose() { }
        }

        /// <summary>
        /// Same pattern for one factor's enrollment data, keyed first by user and then by factor
        /// name; with the data above, only SecureBT and SoftBT resolve.
        /// </summary>
        private class FakeGetFactorEnrollmentDataAction : IDisposable
        {
            private static readonly object _locker = new object();

            private string _user;
            private string _factorName;
            private FactorEnrollmentData _factorEnrollmentData;
            private bool _executeAsyncExecuted = false;

            public FakeGetFactorEnrollmentDataAction(SecurityIdentifier user, string factorName)
            {
                _user = user.Value;
                _factorName = factorName;
            }

            public async Task<int> ExecuteAsync()
            {
                return await Task.Run(async () =>
                {
                    await Task.Delay(new Random().Next(50, 150));
                    _executeAsyncExecuted = true;
                    return 0;
                });
            }

            public FactorEnrollmentData getFactorEnrollmentData()
            {
                if (_executeAsyncExecuted
                    && FakeAdapterData.GetInstance().FactorsEnrollmentData.ContainsKey(_user)
                    && FakeAdapterData.GetInstance().FactorsEnrollmentData[_user].ContainsKey(_factorName))
                {
                    lock (_locker)
                        _factorEnrollmentData = FakeAdapterData.GetInstance().FactorsEnrollmentData[_user][_factorName];
                }
                else
                {
                    _factorEnrollmentData = new FactorEnrollmentData();
                }
                return _factorEnrollmentData;
            }

            public void Dispose()
            {
                _factorEnrollmentData = null;
            }
        }

        /// <summary>
        /// Created eagerly during type initialization; with the private constructor below,
        /// GetInstance is the only way to reach an instance.
        /// </summary>
        private static DiscoveryApi _discoveryApi = new DiscoveryApi();

        public static DiscoveryApi GetInstance() { return _discoveryApi; }

        /// <summary>
        /// Both caches stay null until PopulateFactorsAndActions creates them; a non-null
        /// FactorCache is what marks population as done.
        /// </summary>
        private Dictionary<string, AFactor> FactorCache { get; set; }
        /// <summary>
        /// Keyed by action name; every factor that lists a name shares the single AAction stored
        /// here.
        /// </summary>
        private Dictionary<string, AAction> ActionCache { get; set; }

        private DiscoveryApi() { }

        /// <summary>
        /// Returns null both before population and when the name is not a cached declaration name,
        /// so the result alone cannot tell those cases apart.
        /// </summary>
        public AFactor GetFactor(string factorName)
        {
            if (FactorCache == null)
            {
                return null;
            }
            FactorCache.TryGetValue(factorName, out AFactor orderedFactor);
            return orderedFactor;
        }

        /// <summary>
        /// Turns names into actions in input order, creating and caching any action not seen yet.
        /// ActionCache must exist, so this is reached only during population. A name repeated in
        /// the list yields the same instance twice.
        /// </summary>
        private List<AAction> ActionsFromActionNames(List<string> actionNames)
        {
            List<AAction> orderedActions = new List<AAction>();
            foreach (string actionName in actionNames)
            {
                ActionCache.TryGetValue(actionName, out AAction orderedAction);
                if (orderedAction == null)
                {
                    // Built-in actions get fixed ListOrder values 0 to 3, so they sort ahead of
                    // custom actions, which start at 10.
                    switch (actionName)
                    {
                        case "OSLogin":
                            orderedAction = new OSLogin();
                            orderedAction.ListOrder = 0;
                            break;
                        case "VPNLogin":
                            orderedAction = new VPNLogin();
                            orderedAction.ListOrder = 1;
                            break;
                        case "WalkAwayLock":
                            orderedAction = new WalkAwayLock();
                            orderedAction.ListOrder = 2;
                            break;
                        case "Unattended_VPNLogin":
                            orderedAction = new Unattended_VPNLogin();
                            orderedAction.ListOrder = 3;
                            break;
                        default:
                            orderedAction = new CustomAction(actionName);
                            // Uses the cache size before this action is added, so custom actions
                            // created later sort later. Example: with OSLogin and VPNLogin already
                            // cached, Custom action 1 gets 10 + 2 = 12, and a following Custom
                            // action 2 gets 13.
                            orderedAction.ListOrder = 10 + ActionCache.Count;
                            break;
                    }

                    // Stored before use so later factors naming the same action reuse this object,
                    // and the AddFactor links made later collect on it.
                    ActionCache[actionName] = orderedAction;

                }
                orderedActions.Add(orderedAction);
            }
            return orderedActions;
        }

        /// <summary>
        /// Adds one factor to FactorCache when its declaration name is recognized, then sets its
        /// FactorData and resolved actions. The first FactorData for a declaration name wins; later
        /// ones with the same name are ignored.
        /// </summary>
        private void FactorFromFactorData(FactorData factorData)
        {
            // ignore factors without actions
            if (factorData.actionName == null || factorData.actionName.Length == 0)
                return;

            FactorCache.TryGetValue(factorData.factorDeclarationName, out AFactor factor);
            if (factor == null)
            {
                List<string> actions;

                switch (factorData.factorDeclarationName)
                {
                    case "PtdFactor_Decl":
                        factor = new PinFactor();
                        break;
                    case "AMTLocation":
                        factor = new AMTLocationFactor();
                        break;
                    case "SecureBT":
                        factor = new BluetoothFactor(SecurityEnrollmentType.Secure);
                        break;
                    case "SoftBT":
                        factor = new BluetoothFactor(SecurityEnrollmentType.Soft);
                        break;
                    case "Face":
                        factor = new ExternalFactor(new FaceFactorModel());
                        break;
                    case "SecureFP":
                        factor = new ExternalFactor(new FingerprintFactorModel(SecurityEnrollmentType.Secure));
                        break;
                    case "SoftFP":
                        factor = new ExternalFactor(new FingerprintFactorModel(SecurityEnrollmentType.Soft));
                        break;
                    // Unrecognized declaration names return before caching, so such factors are
                    // absent from FactorCache and none of their action names are turned into
                    // actions.
                    default:
                        return;
                }

                // Cached before its actions are resolved; if ActionsFromActionNames throws,
                // PopulateFactorsAndActions discards the whole FactorCache, so the partly set
                // factor does not survive.
                FactorCache[factorData.factorDeclarationName] = factor;

                factor.FactorData = factorData;
                // Copies the array into a list because ActionsFromActionNames takes a List.
                actions = new List<string>(factorData.actionName);
                factor.Actions = ActionsFromActionNames(actions);
            }
        }

        /// <summary>
        /// Null until populated; otherwise returns the cached factors in the dictionary's
        /// enumeration order, with no sorting.
        /// </summary>
        public List<AFactor> FactorsFromPolicy()
        {
            if (FactorCache == null)
                return null;

            return FactorCache.Values.ToList();
        }

        /// <summary>
        /// Sorted by ListOrder: built-in actions first in their fixed order, then custom actions by
        /// creation; OrderBy is stable, so equal values keep cache order. ActionCache must already
        /// exist, so call this after PopulateFactorsAndActions.
        /// </summary>
        public List<AAction> ActionsFromPolicy()
        {
            return ActionCache.Values.ToList().OrderBy(action => action.ListOrder).ToList();
        }

        public async Task PopulateFactorsAndActions()
        {
            // A second caller waits here until the first finishes, then sees FactorCache set and
            // returns without another adapter call.
            await _populateFactorDataSemaphore.WaitAsync();
            try
            {
                if (FactorCache != null)
                {
                    Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                                    "FactorsData is already populated.");
                    return;
                }
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                                "FactorsData needs populating...");

                // Both caches are replaced before the adapter call, so a retry after a failure
                // also starts with a fresh ActionCache.
                FactorCache = new Dictionary<string, AFactor>();
                ActionCache = new Dictionary<string, AAction>();

                await GetFactorsFromAdapter();

                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                                $"Populated property with {FactorCache.Count} element{(FactorCache.Count == 1 ? "" : "s")}");
            }
            catch
            {
                // Resetting to null makes the next call populate again instead of treating a
                // partial cache as done; the exception still reaches the caller.
                FactorCache = null;
                throw;
            }
            finally
            {
                // Released in finally so a failure or an early return never leaves later callers
                // blocked.
                _populateFactorDataSemaphore.Release();
            }
        }

        /// <summary>
        /// Asks the adapter for all of the user's factors, builds the caches from the reply and
        /// then links actions to factors. Unrecoverable codes throw FactorStatusException; other
        /// error codes are only logged, and the returned data is still processed. A failure is
        /// logged by both catch blocks and rethrown.
        /// </summary>
        private async Task<List<AFactor>> GetFactorsFromAdapter()
        {
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                            "About to call adapter GetFactorsData.");
            try
            {
                using (var action = new AllFactorsDataAction(_currentUser))
                {
                    try
                    {
                        int resultCode = await action.ExecuteAsync();
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                                                     $"GetFactorsDataFromAdapter() adapter call returned result code {resultCode}.");

                        if (IsUnrecoverableError(resultCode))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                            $"GetFactorsDataFromAdapter() result code {resultCode} is unrecoverable error.");

                            throw new FactorStatusException("Unrecoverable error code returned when retrieving enrollment status",
                                                                resultCode);

                        }
                        else if (ErrorCode.IsErrorCode(resultCode))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                           $"GetFactorsDataFromAdapter() result code {resultCode} is error code.");
                        }

                        // Every factor is created before any linking, so the loop below sees the
                        // complete set.
                        foreach (FactorData factorData in action.getFactorsData().factors)
                        {
                            FactorFromFactorData(factorData);
                        }

                        List<AFactor> factors = FactorsFromPolicy();

                        // Gives each action a back-reference to every factor whose list names it;
                        // because actions are shared through ActionCache, an action named by two
                        // factors receives both.
                        foreach (AFactor factorInstance in factors)
                        {
                            foreach (AAction actionInstance in factorInstance.Actions)
                            {
                                actionInstance.AddFactor(factorInstance);
                            }
                        }

                        return factors;
                    }
                    catch (Exception e)
                    {
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                        $"Exception: When calling GetFactorsDataFromAdapter(), the adapter threw an error. Error Message: {e.Message}");
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                // Also receives exceptions raised while disposing the action, which the inner
                // catch does not cover.
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                $"GetFactorsDataFromAdapter() did not complete successfully. Error Message: {e.Message}");
                throw;
            }
        }

        /// <summary>
        /// Writes the enrollment flag and each key:value property at DEBUG level; a null property
        /// array is logged as such and ends the output.
        /// </summary>
        private void LogFactorEnrollmentData(string factorName, FactorEnrollmentData factorEnrollmentData)
        {
            Diagnostics.Severity severity = Diagnostics.Severity.DEBUG;

            Diagnostics.Log("DiscoveryAPI", severity, $"FactorEnrollmentData[{factorName}]:");
            Diagnostics.Log("DiscoveryAPI", severity, "\tisEnrolled: " + factorEnrollmentData.isEnrolled.ToString());

            if (factorEnrollmentData.properties == null)
            {
                Diagnostics.Log("DiscoveryAPI", severity, "\tProperties: == NULL");
                return;
            }

            Diagnostics.Log("DiscoveryAPI", severity, "\tProperties: ");
            foreach (var property in factorEnrollmentData.properties)
            {
                Diagnostics.Log("DiscoveryAPI", severity, $"\t\t{property.key}:{property.value}");
            }
        }

        /// <summary>
        /// Unlike the other adapter queries, this one does not rethrow: any exception, including
        /// the FactorStatusException raised for an unrecoverable code, is logged and turned into a
        /// null result, so callers must check for null.
        /// </summary>
        public async Task<FactorEnrollmentData> GetFactorEnrollmentDataFromAdapter(string factorName)
        {
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                            $"About to call adapter GetFactorEnrollmentDataFromAdapter.");
            try
            {
                using (var action = new GetFactorEnrollmentDataAction(_currentUser, factorName))
                {
                    try
                    {
                        int resultCode = await action.ExecuteAsync();
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                                                    $"GetFactorEnrollmentDataFromAdapter() adapter call returned result code {resultCode}.");

                        if (IsUnrecoverableError(resultCode))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                            $"GetFactorEnrollmentDataFromAdapter() result code {resultCode} is unrecoverable error.");

                            throw new FactorStatusException("Unrecoverable error code returned when retrieving enrollment status",
                                                                resultCode);

                        }
                        else if (ErrorCode.IsErrorCode(resultCode))
                        {
                            // Error codes outside the unrecoverable set are logged, and the data
                            // is still read and returned.
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                           $"GetFactorsDataFromAdapter() result code {resultCode} is error code.");
                        }

                        FactorEnrollmentData policyFactorsData = action.getFactorEnrollmentData();

                        LogFactorEnrollmentData(factorName, policyFactorsData);

                        return policyFactorsData;
                    }
                    catch (Exception e)
                    {
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                        $"Exception: When calling GetFactorEnrollmentDataFromAdapter(), the adapter threw an error. Error Message: {e.Message}");
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                $"GetFactorEnrollmentDataFromAdapter() did not complete successfully. Error Message: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Logs the version, each factor's names, flags and actions joined by " , ", then each set
        /// with its factor names joined by " &amp;&amp; ". Example: a set holding PtdFactor_Decl
        /// and AMTLocation logs as "Set: PtdFactor_Decl &amp;&amp; AMTLocation".
        /// </summary>
        private void LogPolicyFactorsData(PolicyActionFactorsData policyFactorsData)
        {
            Diagnostics.Severity severity = Diagnostics.Severity.DEBUG;

            Diagnostics.Log("DiscoveryAPI", severity, "PolicyData: ");
            Diagnostics.Log("DiscoveryAPI", severity, "\tVersion: " + policyFactorsData.version);
            Diagnostics.Log("DiscoveryAPI", severity, "\tFactors: ");
            foreach (var factor in policyFactorsData.factors)
            {
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tDeclaration Name: " + factor.factorDeclarationName);
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tDefinitionName Name: " + factor.factorDefinitionName);
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tIs supported: " + factor.isSupported.ToString());
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tIs Enrolled: " + factor.isEnrolled.ToString());
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tActions: " + String.Join(" , ", factor.actionName) + "\n");
            }

            Diagnostics.Log("DiscoveryAPI", severity, "\tSets: ");
            foreach (var set in policyFactorsData.sets)
            {
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tSet: " + String.Join(" && ", set));
            }
        }

        /// <summary>
        /// Asks every cached factor to clear its own enrollment data; FactorsFromPolicy returns
        /// null before population, so this must run after PopulateFactorsAndActions.
        /// </summary>
        public void ClearFactorEnrollmentData()
        {
            List<AFactor> factors = FactorsFromPolicy();
            foreach (AFactor factor in factors)
            {
                factor.ClearFactorEnrollmentData();
            }
        }

        /// <summary>
        /// Returns the adapter's policy for one action. Unlike GetFactorEnrollmentDataFromAdapter,
        /// it rethrows failures, including FactorStatusException for unrecoverable codes, after
        /// both catch blocks log them.
        /// </summary>
        public async Task<PolicyActionFactorsData> GetPolicyActionFactorsDataFromAdapter(string actionName)
        {
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                            $"About to call adapter GetPolicyActionFactorsDataFromAdapter.");
            try
            {
                using (var action = new FactorsDataAction(actionName, _currentUser))
                {
                    try
                    {
                        int resultCode = await action.ExecuteAsync();
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO,
                                                    $"Adapter returned result code {resultCode}.");
                        if (IsUnrecoverableError(resultCode))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                            $"GetPolicyActionFactorsDataFromAdapter() result code {resultCode} is unrecoverable error.");

                            throw new FactorStatusException("Unrecoverable error code returned when retrieving enrollment status",
                                                                resultCode);
                        }
                        else if (ErrorCode.IsErrorCode(resultCode))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                           $"GetPolicyActionFactorsDataFromAdapter() result code {resultCode} is error code.");
                        }

                        PolicyActionFactorsData policyFactorsData = action.getPolicyActionFactorsData();

                        // Logged at DEBUG level before the data is handed back to the caller.
                        LogPolicyFactorsData(policyFactorsData);

                        return policyFactorsData;
                    }
                    catch (Exception e)
                    {
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                        $"Exception: When calling GetFactorsDataFromAdapter(), the adapter threw an error. Error Message: {e.Message}");
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE,
                                $"GetFactorsDataFromAdapter() did not complete successfully. Error Message: {e.Message}");
                throw;
            }
        }

        //IAF emitted errors that the calling application cannot recover from.
        private bool IsUnrecoverableError(int errorCode)
        {
            // Membership in this set alone decides; other codes that ErrorCode.IsErrorCode reports
            // are only logged by the callers, and processing continues.
            var unrecoverableErrors = new HashSet<int>()
            {
                ErrorCode.ADMINISTRATION_DATA_ERROR,
                ErrorCode.ADMINISTRATION_OPERATION_ERROR,
                ErrorCode.ADMIN_CREDENTIAL_ALREADY_SET,
                ErrorCode.ADMIN_CREDENTIAL_NOT_SET,
                ErrorCode.SYSTEM_ERROR,
                ErrorCode.POLICY_ERROR,
                ErrorCode.POLICY_SIGNATURE_ERROR,
                ErrorCode.NOT_IMPLEMENTED_ERROR,
                ErrorCode.SIGNATURE_VERIFICATION_FAILED,
                ErrorCode.SET_CERTIFICATE_ERROR,
                ErrorCode.FACTOR_TIME_OUT_EXPIRED,
                ErrorCode.ENGINE_NOT_AVAILABLE
            };

            return unrecoverableErrors.Contains(errorCode);

        }
    }
}
