/*
 * Builds one shared, process-wide catalogue of authentication factors and the actions they unlock
 * from data returned by the adapter, and exposes per-factor enrollment queries and per-action
 * policy queries over the same adapter. PopulateFactorsAndActions must finish before GetFactor or
 * the policy lists give results: it calls the adapter once, turns each returned factor record into
 * an AFactor, resolves its action names into shared AAction objects, then links every action back
 * to its factors. The two dictionaries hold that catalogue and are replaced, never merged, on each
 * population attempt. The enrollment and policy methods are stateless adapter round trips that
 * sort result codes into fatal, logged-only and success. Private nested classes keep fixed
 * in-memory policy data and action types with the same call shape as the adapter actions, serving
 * data for the current user only.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Model.Actions;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace MfaFactorManagement.Model
{
    /// <summary>
    /// Singleton; the constructor is private, so callers reach the single instance through
    /// GetInstance.
    /// </summary>
    class DiscoveryApi : IDiscoveryApi
    {
        private static object _locker = new object();
        /// <summary>
        /// Count of one, so at most one caller at a time runs the body of
        /// PopulateFactorsAndActions; later callers wait asynchronously instead of blocking a
        /// thread.
        /// </summary>
        private static System.Threading.SemaphoreSlim _populateFactorDataSemaphore = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Taken once when the type initialises, so every adapter call from this class passes the
        /// SID of the process identity as it was at that moment.
        /// </summary>
        private static readonly SecurityIdentifier _currentUser = WindowsIdentity.GetCurrent().User;
        /// <summary>
        /// Created eagerly during type initialisation, after the static fields declared above it.
        /// </summary>
        private static DiscoveryApi _discoveryApi = new DiscoveryApi();

        /// <summary>
        /// Keyed by factor declaration name; holds only the declaration names that
        /// FactorFromFactorData recognises.
        /// </summary>
        private Dictionary<string, AFactor> FactorCache { get; set; }
        /// <summary>
        /// Keyed by action name, so each action name maps to one AAction shared by every factor
        /// that lists it.
        /// </summary>
        private Dictionary<string, AAction> ActionCache { get; set; }
        /// <summary>
        /// Volatile because it is read without the semaphore, both by GetFactor and on the fast
        /// path of PopulateFactorsAndActions; it is set only after both caches are filled.
        /// </summary>
        private volatile bool _populated;

        public static DiscoveryApi GetInstance()
        {
            return _discoveryApi;
        }

        private DiscoveryApi()
        { }

        public AFactor GetFactor(String factorName)
        {
            // Before population has completed there is no catalogue to consult, so null is
            // returned rather than touching a cache that may be null or only half filled.
            if (!_populated) return null;

            AFactor factor;
            // An unknown name leaves factor at its default, so the method returns null in that
            // case too.
            FactorCache.TryGetValue(factorName, out factor);
            return factor;
        }

        /// <summary>
        /// Enumerates installed products that share an upgrade code, writing one product code per
        /// call into the supplied buffer; zero means success.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint MsiEnumRelatedProducts(String strUpgradeCode, int reserved, int iIndex, StringBuilder sbProductCode);

        /// <summary>
        /// Reads one named property of an installed product; len passes the buffer capacity in and
        /// the length written out.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref int len);

        /// <summary>
        /// Upgrade code passed to MsiEnumRelatedProducts to find the installed product whose
        /// version is reported.
        /// </summary>
        private string _upgradeCode = "{A402B57E-13CB-4558-A69A-628DCDF7F5A7}";

        public string GetVersionNumber()
        {
            // A product code is a braced GUID of 38 characters, so 39 leaves room for the
            // terminating null.
            StringBuilder productsStrBuilder = new StringBuilder(39);
            // Index 0 asks only for the first related product; if none is installed or the call
            // fails, control falls through to the empty result.
            if (MsiEnumRelatedProducts(_upgradeCode, 0, 0, productsStrBuilder) == 0)
            {
                int bufLen = 255;
                StringBuilder valueBuf = new StringBuilder(bufLen);
                // The return code of this call is not checked, so a failed read leaves valueBuf
                // empty and the format below receives an empty version.
                MsiGetProductInfo(productsStrBuilder.ToString(), "VersionString", valueBuf, ref bufLen);
                // The version string is placed into a format string taken from the project
                // resources.
                return String.Format(Resources.JalviNiaVersion, valueBuf.ToString());
            }
            // Callers get an empty string, not null, when no related product is found.
            return "";
        }

        /// <summary>
        /// Maps action names to cached AAction objects in the same order as the input, creating and
        /// caching any action not yet seen; duplicate names in the list yield the same object
        /// twice.
        /// </summary>
        private List<AAction> ActionsFromActionNames(List<String> actionNames)
        {
            List<AAction> actions = new List<AAction>();

            foreach (String actionName in actionNames)
            {
                AAction action;
                ActionCache.TryGetValue(actionName, out action);

                // TryGetValue leaves action null on a miss, which is how a first sighting is
                // detected.
                if (action == null)
                {
                    switch (actionName)
                    {
                        // The four known actions get fixed sort positions 0 to 3, which
                        // ActionsFromPolicy uses to list them first.
                        case "OSLogin":
                            action = new OSLogin() { ListOrder = 0 };
                            break;
                        case "VPNLogin":
                            action = new VPNLogin() { ListOrder = 1 };
                            break;
                        case "WalkAwayLock":
                            action = new WalkAwayLock() { ListOrder = 2 };
                            break;
                        case "Unattended_VPNLogin":
                            action = new Unattended_VPNLogin() { ListOrder = 3 };
                            break;
                        default:
                            // The cache size is read before this action is added, so custom
                            // actions sort after the known ones in discovery order; with OSLogin
                            // and VPNLogin already cached, the first custom action gets 10 + 2 =
                            // 12 and the next one 13.
                            action = new CustomAction(actionName) { ListOrder = 10 + ActionCache.Count };
                            break;
                    }

                    // Caching here makes later factors that list the same name reuse this object,
                    // which matters because GetFactorsFromAdapter attaches each factor to these
                    // shared actions.
                    ActionCache[actionName] = action;
                }

                actions.Add(action);
            }

            return actions;
        }

        /// <summary>
        /// Turns one adapter factor record into a cached AFactor of the matching type; records that
        /// are action-less, already cached or of an unknown declaration name leave the caches
        /// untouched.
        /// </summary>
        private async Task FactorFromFactorData(FactorData factorData)
        {
            // A factor that unlocks no action is left out of the catalogue altogether, so it never
            // appears in FactorsFromPolicy.
            if (factorData.actionName == null || factorData.actionName.Length == 0) return;

            AFactor factor;
            FactorCache.TryGetValue(factorData.factorDeclarationName, out factor);

            // Duplicate declaration names keep the first record; later ones are ignored, including
            // their action lists.
            if (factor != null) return;

            switch (factorData.factorDeclarationName)
            {
                case "PtdFactor_Decl":
                    PinFactor pFactor = new PinFactor();
                    // Parameters are loaded before the factor is cached; if loading throws,
                    // nothing is cached and the exception reaches PopulateFactorsAndActions, which
                    // discards both caches.
                    await pFactor.LoadParameters();
                    factor = pFactor;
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
                case "PhysicalSmartcard":
                    ExternalFactor exFactor = new ExternalFactor(new PhysicalSmartcardFactorModel());
                    await exFactor.LoadParameters();
                    factor = exFactor;
                    break;
                // Unrecognised declaration names are dropped without caching and without touching
                // ActionCache.
                default:
                    return;
            }

            // The factor is cached before its actions are resolved, so the ActionCache count read
            // for custom action ordering reflects only earlier factors' actions.
            FactorCache[factorData.factorDeclarationName] = factor;

            // The raw adapter record stays attached to the factor.
            factor.FactorData = factorData;

            // Copies the action-name array into a list, which is the type ActionsFromActionNames
            // takes.
            List<string> actionNames = new List<string>(factorData.actionName);

            // Only this side of the factor-action link is set here; the reverse link is added in
            // GetFactorsFromAdapter after every record has been processed.
            factor.Actions = ActionsFromActionNames(actionNames);
        }

        /// <summary>
        /// Returns a new list on each call, in dictionary enumeration order; null when the caches
        /// are unset, either before the first population attempt or after a failed one.
        /// </summary>
        public List<AFactor> FactorsFromPolicy()
        {
            return FactorCache == null ? null : FactorCache.Values.ToList();
        }

        public List<AAction> ActionsFromPolicy()
        {
            // Sorted by ListOrder, so the four known actions come first (0 to 3) and custom
            // actions follow in the order they were first seen.
            return ActionCache.Values.ToList().OrderBy(action => action.ListOrder).ToList();
        }

        public async Task PopulateFactorsAndActions()
        {
            // The flag is read before the semaphore is taken. Once population has completed, later
            // calls return at once and do not query the adapter again.
            if (_populated)
            {
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, "FactorsData is already populated.");
                return;
            }

            // Waiting here, rather than locking, lets the adapter call inside be awaited while
            // other callers queue.
            await _populateFactorDataSemaphore.WaitAsync();
            try
            {
                // Checked again under the semaphore: a caller that queued while another was
                // populating returns here instead of calling the adapter a second time.
                if (_populated) return;
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, "FactorsData needs populating...");
                // Fresh dictionaries each attempt, so a retry after a failure never builds on
                // leftovers from the earlier attempt.
                FactorCache = new Dictionary<string, AFactor>();
                ActionCache = new Dictionary<string, AAction>();
                // The returned list is not used; the results are the two caches filled as a side
                // effect.
                await GetFactorsFromAdapter();
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, String.Format("Populated property with {0} element{1}", FactorCache.Count, FactorCache.Count == 1 ? "" : "s"));
                // Set only after both caches are complete, so no reader seeing true can find them
                // half built.
                _populated = true;
            }
            catch
            {
                // Unset caches make FactorsFromPolicy return null and keep _populated false, so
                // the next call retries from scratch.
                FactorCache = null;
                ActionCache = null;
                throw;
            }
            finally
            {
                // The semaphore is released in finally, so a throwing adapter call does not block
                // later callers. A failed call leaves the caches unassigned.
                _populateFactorDataSemaphore.Release();
            }
        }

        /// <summary>
        /// Makes one adapter call for all factors of the current user, fills both caches from it,
        /// then wires each action to its factors; it expects fresh, empty caches from
        /// PopulateFactorsAndActions.
        /// </summary>
        private async Task<List<AFactor>> GetFactorsFromAdapter()
        {
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, "About to call adapter GetFactorsData.");
            try
            {
                using (GALDEZO.MFA.Adapter.AllFactorsDataAction allFactorsDataAction = new GALDEZO.MFA.Adapter.AllFactorsDataAction(DiscoveryApi._currentUser))
                {
                    try
                    {
                        // The using block disposes the adapter action once the data has been read
                        // or an exception has left the block.
                        int result = await allFactorsDataAction.ExecuteAsync();

                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, String.Format("GetFactorsDataFromAdapter() adapter call returned result code {0}.", result));

                        // Fatal codes stop population with a FactorStatusException that carries
                        // the code.
                        if (IsUnrecoverableError(result))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorsDataFromAdapter() result code {0} is unrecoverable error.", result));
                            throw new FactorStatusException("Unrecoverable error code returned when retrieving enrollment status", result);
                        }

                        // Any other error code is only logged; the factor data is still read and
                        // used below.
                        if (ErrorCode.IsErrorCode(result))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorsDataFromAdapter() result code {0} is error code.", result));
                        }

                        // Read only after ExecuteAsync has completed, since the data is produced
                        // by that call.
                        GALDEZO.MFA.Adapter.PolicyFactorsData policyFactorsData = allFactorsDataAction.getFactorsData();

                        // Records are processed one at a time with await, so the order of actions
                        // in ActionCache, and thus custom action sort order, follows the adapter's
                        // record order.
                        foreach (GALDEZO.MFA.Adapter.FactorData factorData in policyFactorsData.factors)
                        {
                            await FactorFromFactorData(factorData);
                        }

                        // Reads back from the cache, so only records that produced a factor take
                        // part in the linking below.
                        List<AFactor> factorsList = FactorsFromPolicy();

                        // Adds the reverse link: each shared action learns every factor that
                        // unlocks it; an action listed by three factors receives three AddFactor
                        // calls.
                        foreach (AFactor factor in factorsList)
                        {
                            foreach (AAction action in factor.Actions)
                            {
                                action.AddFactor(factor);
                            }
                        }

                        return factorsList;
                    }
                    catch (Exception e)
                    {
                        // The exception is logged here and again by the outer handler before it
                        // reaches PopulateFactorsAndActions.
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("Exception: When calling GetFactorsDataFromAdapter(), the adapter threw an error. Error Message: {0}", e.Message));
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures from the inner block and from constructing or disposing the
                // adapter action; every failure is rethrown.
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorsDataFromAdapter() did not complete successfully. Error Message: {0}", e.Message));
                throw;
            }
        }

        /// <summary>
        /// Writes one factor's enrollment flag and each key-value property to the debug log.
        /// </summary>
        private void LogFactorEnrollmentData(string factorName, FactorEnrollmentData factorEnrollmentData)
        {
            Diagnostics.Severity severity = Diagnostics.Severity.DEBUG;
            Diagnostics.Log("DiscoveryAPI", severity, String.Format("FactorEnrollmentData[{0}]:", factorName));
            // This line runs before the properties null check, so it reads isEnrolled even when
            // the record has no properties.
            Diagnostics.Log("DiscoveryAPI", severity, "\tisEnrolled: " + factorEnrollmentData.isEnrolled.ToString());

            // A record with no properties logs a marker line and stops.
            if (factorEnrollmentData.properties == null)
            {
                Diagnostics.Log("DiscoveryAPI", severity, "\tProperties: == NULL");
                return;
            }

            Diagnostics.Log("DiscoveryAPI", severity, "\tProperties: ");

            foreach (FactorEnrollmentProperty property in factorEnrollmentData.properties)
            {
                Diagnostics.Log("DiscoveryAPI", severity, String.Format("\t\t{0}:{1}", property.key, property.value));
            }
        }

        // Invoke adapter to get the determine enrollment data for a given factor
        public async Task<FactorEnrollmentData> GetFactorEnrollmentDataFromAdapter(string factorName)
        {
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, "About to call adapter GetFactorEnrollmentDataFromAdapter.");

            try
            {
                // Unlike the policy population, this call needs the factor name as well as the
                // user SID.
                using (GetFactorEnrollmentDataAction factorsDataAction = new GetFactorEnrollmentDataAction(DiscoveryApi._currentUser, factorName))
                {
                    try
                    {
                        int result = await factorsDataAction.ExecuteAsync();

                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, String.Format("GetFactorEnrollmentDataFromAdapter() adapter call returned result code {0}.", result));

                        // Only fatal codes raise; any other failure in this method returns null to
                        // the caller.
                        if (IsUnrecoverableError(result))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorEnrollmentDataFromAdapter() result code {0} is unrecoverable error.", result));
                            throw new FactorStatusException("Unrecoverable error code returned when retrieving enrollment status", result);
                        }

                        // Non-fatal error codes are logged and the data is still returned.
                        if (ErrorCode.IsErrorCode(result))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorsDataFromAdapter() result code {0} is error code.", result));
                        }

                        FactorEnrollmentData factorEnrollmentData = factorsDataAction.getFactorEnrollmentData();

                        // If the adapter hands back null here, reading isEnrolled during logging
                        // throws, and the generic handler below turns that into a null result.
                        LogFactorEnrollmentData(factorName, factorEnrollmentData);

                        return factorEnrollmentData;
                    }
                    catch (FactorStatusException)
                    {
                        // Rethrown as is so the generic handler below does not swallow the fatal
                        // code.
                        throw;
                    }
                    catch (Exception e)
                    {
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("Exception: When calling GetFactorEnrollmentDataFromAdapter(), the adapter threw an error. Error Message: {0}", e.Message));
                        // Any other failure is logged and reported as null, so callers must handle
                        // a null enrollment record.
                        return null;
                    }
                }
            }
            catch (FactorStatusException)
            {
                // Lets the fatal exception raised inside the using block pass the outer generic
                // handler unchanged.
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorEnrollmentDataFromAdapter() did not complete successfully. Error Message: {0}", e.Message));
                // Covers failures outside the inner try, such as constructing or disposing the
                // adapter action; these also yield null.
                return null;
            }
        }

        /// <summary>
        /// Writes each enrollment parameter of a factor to the debug log, or a marker line when the
        /// array is null.
        /// </summary>
        private void LogFactorEnrollmentParameters(string factorName, FactorEnrollmentParameter[] factorEnrollmentParameters)
        {
            Diagnostics.Severity severity = Diagnostics.Severity.DEBUG;
            Diagnostics.Log("DiscoveryAPI", severity, String.Format("FactorEnrollmentParameters[{0}]:", factorName));

            if (factorEnrollmentParameters == null)
            {
                Diagnostics.Log("DiscoveryAPI", severity, "\tProperties: == NULL");
                return;
            }

            Diagnostics.Log("DiscoveryAPI", severity, "\tProperties: ");

            foreach (FactorEnrollmentParameter property in factorEnrollmentParameters)
            {
                Diagnostics.Log("DiscoveryAPI", severity, String.Format("\t\t{0}:{1}", property.key, property.value));
            }
        }

        // Invoke adapter to get the determine enrollment parameter data for a factor
        public async Task<FactorEnrollmentParameter[]> GetFactorEnrollmentParametersFromAdapter(string factorName)
        {
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, "About to call adapter GetFactorEnrollmentParametersFromAdapter.");

            try
            {
                // This adapter action takes only the factor name, not the user SID, so parameters
                // are per factor rather than per user.
                using (GALDEZO.MFA.Adapter.GetFactorEnrollmentParametersAction factorsDataAction = new GALDEZO.MFA.Adapter.GetFactorEnrollmentParametersAction(factorName))
                {
                    try
                    {
                        int result = await factorsDataAction.ExecuteAsync();

                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, String.Format("GetFactorEnrollmentParametersFromAdapter() adapter call returned result code {0}.", result));

                        if (IsUnrecoverableError(result))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorEnrollmentParametersFromAdapter() result code {0} is unrecoverable error.", result));
                            // Fatal codes raise, as in the other adapter calls; other failures
                            // below return null.
                            throw new FactorStatusException("Unrecoverable error code returned when retrieving enrollment parameter status", result);
                        }

                        if (ErrorCode.IsErrorCode(result))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorEnrollmentParametersFromAdapter() result code {0} is error code.", result));
                        }

                        // May be null; the logger handles that, and the array is returned as
                        // received.
                        FactorEnrollmentParameter[] enrollmentParameters = factorsDataAction.getFactorEnrollmentParameters();

                        LogFactorEnrollmentParameters(factorName, enrollmentParameters);

                        return enrollmentParameters;
                    }
                    catch (FactorStatusException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("Exception: When calling GetFactorEnrollmentParametersFromAdapter(), the adapter threw an error. Error Message: {0}", e.Message));
                        // Any non-fatal exception gives the caller null, the same convention as
                        // the enrollment data query.
                        return null;
                    }
                }
            }
            catch (FactorStatusException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorEnrollmentParametersFromAdapter() did not complete successfully. Error Message: {0}", e.Message));
                // Failures while creating or disposing the adapter action also end in null.
                return null;
            }
        }

        /// <summary>
        /// Dumps the policy version, every factor record and every factor set of one action to the
        /// debug log.
        /// </summary>
        private void LogPolicyFactorsData(PolicyActionFactorsData policyFactorsData)
        {
            Diagnostics.Severity severity = Diagnostics.Severity.DEBUG;
            Diagnostics.Log("DiscoveryAPI", severity, "PolicyData: ");
            Diagnostics.Log("DiscoveryAPI", severity, "\tVersion: " + policyFactorsData.version);
            Diagnostics.Log("DiscoveryAPI", severity, "\tFactors: ");

            foreach (FactorData factorData in policyFactorsData.factors)
            {
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tDeclaration Name: " + factorData.factorDeclarationName);
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tDefinitionName Name: " + factorData.factorDefinitionName);
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tIs supported: " + factorData.isSupported);
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tIs Enrolled: " + factorData.isEnrolled);
                // String.Join lists every action name a factor record carries.
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tActions: " + String.Join(" , ", factorData.actionName) + "\n");
            }

            Diagnostics.Log("DiscoveryAPI", severity, "\tSets: ");
            // Each set is a group of factor names that are joined with && in the log, one set per
            // line.
            foreach (string[] set in policyFactorsData.sets)
            {
                Diagnostics.Log("DiscoveryAPI", severity, "\t\tSet: " + String.Join(" && ", set));
            }
        }

        // Clears the cached factor enrollment data for all factors.  This method can be invoked externally.
        public void ClearFactorEnrollmentData()
        {
            // Delegates to each cached factor; it depends on FactorsFromPolicy, so population must
            // have succeeded first.
            foreach (AFactor factor in FactorsFromPolicy())
            {
                factor.ClearFactorEnrollmentData();
            }
        }

        // Invoke adapter to get the factors required / action combo
        public async Task<PolicyActionFactorsData> GetPolicyActionFactorsDataFromAdapter(string actionName)
        {
            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, "About to call adapter GetPolicyActionFactorsDataFromAdapter.");

            try
            {
                // Asks the adapter for the policy of one named action for the current user.
                using (GALDEZO.MFA.Adapter.FactorsDataAction factorsDataAction = new GALDEZO.MFA.Adapter.FactorsDataAction(actionName, DiscoveryApi._currentUser))
                {
                    try
                    {
                        int result = await factorsDataAction.ExecuteAsync();

                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.INFO, String.Format("Adapter returned result code {0}.", result));

                        // Fatal codes throw; non-fatal codes are logged and the policy data is
                        // still returned.
                        if (IsUnrecoverableError(result))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetPolicyActionFactorsDataFromAdapter() result code {0} is unrecoverable error.", result));
                            throw new FactorStatusException("Unrecoverable error code returned when retrieving enrollment status", result);
                        }

                        if (ErrorCode.IsErrorCode(result))
                        {
                            Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetPolicyActionFactorsDataFromAdapter() result code {0} is error code.", result));
                        }

                        GALDEZO.MFA.Adapter.PolicyActionFactorsData policyFactorsData = factorsDataAction.getPolicyActionFactorsData();

                        // The whole policy, including its factor sets, is logged at debug level
                        // before being returned.
                        LogPolicyFactorsData(policyFactorsData);

                        return policyFactorsData;
                    }
                    catch (Exception e)
                    {
                        // Unlike the enrollment queries, every exception here, fatal or not, is
                        // logged and rethrown rather than turned into null.
                        Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("Exception: When calling GetFactorsDataFromAdapter(), the adapter threw an error. Error Message: {0}", e.Message));
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                // The outer handler logs again and rethrows, so one failure produces two log
                // entries.
                Diagnostics.Log("DiscoveryApi", Diagnostics.Severity.FAILURE, String.Format("GetFactorsDataFromAdapter() did not complete successfully. Error Message: {0}", e.Message));
                throw;
            }
        }

        /// <summary>
        /// Sorts an adapter result code into the twelve fatal codes listed here versus all others;
        /// codes not in the set are never treated as fatal, even if ErrorCode reports them as
        /// errors.
        /// </summary>
        private bool IsUnrecoverableError(int errorCode)
        {
            // Application should abort on unrecoverable error.  These are result codes returned by the adapter.
            HashSet<int> unrecoverableErrorCodes = new HashSet<int>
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

            // The set is rebuilt on every call; membership is by exact integer value.
            return unrecoverableErrorCodes.Contains(errorCode);
        }

        // Fake data when real adapter is not present
        private class FakeAdapterData
        {
            /// <summary>
            /// SID string of the process identity, used as the key for every per-user table below;
            /// it hides the outer SecurityIdentifier field of the same name inside this class.
            /// </summary>
            private static readonly String _currentUser = WindowsIdentity.GetCurrent().User.Value;

            /// <summary>
            /// Policy factor data per user SID; only the current user has an entry.
            /// </summary>
            public Dictionary<string, PolicyFactorsData> FactorsData { get; private set; }

            /// <summary>
            /// Policy data per user SID, then per action name.
            /// </summary>
            public Dictionary<string, Dictionary<string, PolicyActionFactorsData>> PolicyActionFactorsData;

            /// <summary>
            /// Enrollment data per user SID, then per factor declaration name.
            /// </summary>
            public Dictionary<string, Dictionary<string, FactorEnrollmentData>> FactorsEnrollmentData;

            /// <summary>
            /// Enrollment parameters per factor name, with no user level.
            /// </summary>
            public Dictionary<string, List<FactorEnrollmentParameter>> FactorsEnrollmentParameters;

            /// <summary>
            /// Fills all four tables once; the action tables are derived from the factor records,
            /// so the factor table must be built first.
            /// </summary>
            private FakeAdapterData()
            {
                // Factors Data - hard coded policy for OSLogin test.
                FactorsData = new Dictionary<string, PolicyFactorsData>()
                {
                    [_currentUser] = new PolicyFactorsData()
                    {
                        user = _currentUser,
                        version = 1,
                        factors = new FactorData[]
                        {
                            new FactorData{factorDeclarationName = PFP, factorDefinitionName = PFP, isEnrolled = true, isSupported = true, actionName = new String[]{OSLOGIN, CUSTOM_ACTION_1}},
                            new FactorData{factorDeclarationName = PIN, factorDefinitionName = PIN, isEnrolled = false, isSupported = true, actionName = new String[]{OSLOGIN, VPNLOGIN, CUSTOM_ACTION_2}},
                            new FactorData{factorDeclarationName = SC, factorDefinitionName = SC, isEnrolled = true, isSupported = true, actionName = new String[]{OSLOGIN, VPNLOGIN, CUSTOM_ACTION_2}}
                        }
                    },
                };

                // Each action's factors are the factor records listing that action: OSLogin
                // matches all three records, VPNLogin matches the PIN and smartcard records, and
                // each custom action matches one record.
                PolicyActionFactorsData = new Dictionary<string, Dictionary<string, PolicyActionFactorsData>>()
                {
                    [_currentUser] = new Dictionary<string, PolicyActionFactorsData>()
                    {
                        [OSLOGIN] = new PolicyActionFactorsData()
                        {
                            version = 1,
                            factors = FactorsData[_currentUser].factors.Where(fd => fd.actionName.Contains(OSLOGIN)).ToArray(),
                            sets = new String[][]
                            {
                                new String[]{PFP}
                            }
                        },
                        [VPNLOGIN] = new PolicyActionFactorsData()
                        {
                            version = 1,
                            factors = FactorsData[_currentUser].factors.Where(fd => fd.actionName.Contains(VPNLOGIN)).ToArray(),
                            sets = new String[][]
                            {
                                new String[]{PIN},
                                new String[]{AMT},
                                new String[]{FC}
                            }
                        },
                        [CUSTOM_ACTION_1] = new PolicyActionFactorsData()
                        {
                            version = 1,
                            factors = FactorsData[_currentUser].factors.Where(fd => fd.actionName.Contains(CUSTOM_ACTION_1)).ToArray(),
                            sets = new String[][]
                            {
                                new String[]{PFP}
                            }
                        },
                        [CUSTOM_ACTION_2] = new PolicyActionFactorsData()
                        {
                            version = 1,
                            factors = FactorsData[_currentUser].factors.Where(fd => fd.actionName.Contains(CUSTOM_ACTION_2)).ToArray(),
                            sets = new String[][]
                            {
                                new String[]{PFP}
                            }
                        },
                    }
                };

                // Enrollment data exists only for the two Bluetooth declaration names; any other
                // factor name falls through to an empty record in the matching action type.
                FactorsEnrollmentData = new Dictionary<string, Dictionary<string, FactorEnrollmentData>>()
                {
                    [_currentUser] = new Dictionary<string, FactorEnrollmentData>()
                    {
                        [PBT] = new FactorEnrollmentData()
                        {
                            isEnrolled = true,
                            properties = new FactorEnrollmentProperty[]
                            {
                                new FactorEnrollmentProperty(){key="EnrollmentValidity", value="ALLOWED"}
                            }
                        },
                        [SBT] = new FactorEnrollmentData()
                        {
                            isEnrolled = true,
                            properties = new FactorEnrollmentProperty[]
                            {
                                new FactorEnrollmentProperty(){key="EnrollmentValidity", value="NOT_ALLOWED"}
                            }
                        }
                    }
                };

                // Only the PIN declaration name has parameters; both values are strings.
                FactorsEnrollmentParameters = new Dictionary<string, List<FactorEnrollmentParameter>>()
                {
                    [PIN] = new List<FactorEnrollmentParameter>()
                    {
                        new FactorEnrollmentParameter(){key = "pinMinUnique", value="6"},
                        new FactorEnrollmentParameter(){key = "pinMinLength", value="6"},
                    },
                };
            }

            /// <summary>
            /// Action and factor names shared by the tables above; the factor values match the
            /// declaration names recognised in FactorFromFactorData.
            /// </summary>
            const String OSLOGIN = "OSLogin";
            const String VPNLOGIN = "VPNLogin";
            const String WALKAWAYLOCK = "WalkAwayLock";
            const String CUSTOM_ACTION_1 = "Custom action 1";
            const String CUSTOM_ACTION_2 = "Custom action 2";
            const String CUSTOM_ACTION_3 = "Custom action 3";
            const String CUSTOM_ACTION_4 = "Custom action 4";
            const String PBT = "SecureBT";
            const String SBT = "SoftBT";
            const String PIN = "PtdFactor_Decl";
            const String AMT = "AMTLocation";
            const String PFP = "SecureFP";
            const String SFP = "SoftFP";
            const String FC = "Face";
            const String SC = "PhysicalSmartcard";

            /// <summary>
            /// Created on first request and kept for the life of the process.
            /// </summary>
            private static FakeAdapterData _instance;

            public static FakeAdapterData GetInstance()
            {
                // Returns the existing instance or creates and stores one on the first call.
                return _instance == null ? _instance = new FakeAdapterData() : _instance;
            }
        }

        private class FakeAllFactorsDataAction : IDisposable
        {
            private static readonly Object _locker = new Object();
            private String _user;
            GALDEZO.MFA.Adapter.PolicyFactorsData _factorsData;
            /// <summary>
            /// Set by ExecuteAsync; the getter serves table data only once it is true.
            /// </summary>
            private bool _executeAsyncExecuted = false;

            public FakeAllFactorsDataAction(SecurityIdentifier user)
            {
                this._user = user.Value;
            }

            public async Task<int> ExecuteAsync()
            {
                // The work runs on the thread pool and is awaited, so the flag is set before
                // ExecuteAsync completes.
                await Task.Run(async () =>
                {
                    // Random.Next excludes its upper bound, so the wait lasts between 50 and 149
                    // milliseconds.
                    await Task.Delay(new Random().Next(50, 150));
                    this._executeAsyncExecuted = true;
                    return 0;
                });

                // Always reports 0, so callers never see an error code from this class.
                return 0;
            }

            // Returns the filtered set of factors data based upon the user ID of the filtered policy data
            public GALDEZO.MFA.Adapter.PolicyFactorsData getFactorsData()
            {
                // Real table data only when ExecuteAsync has run and the user has an entry;
                // otherwise an empty record is built.
                if (this._executeAsyncExecuted && FakeAdapterData.GetInstance().FactorsData.ContainsKey(_user))
                {
                    lock (_locker)
                    {
                        // Hands out the shared record from the table itself, not a copy.
                        this._factorsData = FakeAdapterData.GetInstance().FactorsData[_user];
                    }
                }
                else
                {
                    // The fallback has no factors and names the process user, whatever SID was
                    // passed to the constructor.
                    this._factorsData = new GALDEZO.MFA.Adapter.PolicyFactorsData()
                    {
                        factors = new GALDEZO.MFA.Adapter.FactorData[0],
                        version = 1,
                        user = _currentUser.Value
                    };
                }

                return this._factorsData;
            }

            public void Dispose()
            {
                // Dropping the reference makes a later getter call rebuild or refetch the record.
                this._factorsData = null;
            }
        }

        private class FakeFactorsDataAction : IDisposable
        {
            private static readonly Object _locker = new Object();

            private String _user;
            private String _actionName;
            private GALDEZO.MFA.Adapter.PolicyActionFactorsData _policyActionFactorsData;
            private bool _executeAsyncExecuted = false;

            public async Task<int> ExecuteAsync()
            {
                await Task.Run(async () =>
                  {
                      await Task.Delay(new Random().Next(50, 150));
                      this._executeAsyncExecuted = true;
                      return 0;
                  });

                return 0;
            }

            public FakeFactorsDataAction(string actionName, SecurityIdentifier user)
            {
                this._user = user.Value;
                this._actionName = actionName;
            }

            public GALDEZO.MFA.Adapter.PolicyActionFactorsData getPolicyActionFactorsData()
            {
                // All three conditions must hold; a missing user or an unknown action name gives
                // an empty policy record.
                if (this._executeAsyncExecuted && FakeAdapterData.GetInstance().PolicyActionFactorsData.ContainsKey(this._user) && FakeAdapterData.GetInstance().PolicyActionFactorsData[_user].ContainsKey(_actionName))
                {
                    lock (_locker)
                    {
                        this._policyActionFactorsData = FakeAdapterData.GetInstance().PolicyActionFactorsData[_user][_actionName];
                    }
                }
                else
                {
                    // The default record leaves version, factors and sets at their defaults.
                    this._policyActionFactorsData = new GALDEZO.MFA.Adapter.PolicyActionFactorsData();
                }

                return this._policyActionFactorsData;
            }

            /// <summary>
            /// Nothing is held besides the record reference, and it is left in place.
            /// </summary>
            public void Dispose()
            {
            }
        }

        private class FakeGetFactorEnrollmentDataAction : IDisposable
        {
            private static readonly Object _locker = new Object();

            private String _user;
            private String _factorName;
            private GALDEZO.MFA.Adapter.FactorEnrollmentData _factorEnrollmentData;
            private bool _executeAsyncExecuted = false;

            public FakeGetFactorEnrollmentDataAction(SecurityIdentifier user, string factorName)
            {
                this._user = user.Value;
                this._factorName = factorName;
            }

            public async Task<int> ExecuteAsync()
            {
                await Task.Run(async () =>
                {
                    await Task.Delay(new Random().Next(50, 150));
                    this._executeAsyncExecuted = true;
                    return 0;
                });

                return 0;
            }

            public GALDEZO.MFA.Adapter.FactorEnrollmentData getFactorEnrollmentData()
            {
                // Data only after ExecuteAsync and only for a user and factor pair in the table,
                // which holds just the two Bluetooth entries.
                if (this._executeAsyncExecuted && FakeAdapterData.GetInstance().FactorsEnrollmentData.ContainsKey(this._user) && FakeAdapterData.GetInstance().FactorsEnrollmentData[_user].ContainsKey(_factorName))
                {
                    lock (_locker)
                    {
                        this._factorEnrollmentData = FakeAdapterData.GetInstance().FactorsEnrollmentData[_user][_factorName];
                    }
                }
                else
                {
                    // Missing entries give a default record instead of null.
                    this._factorEnrollmentData = new GALDEZO.MFA.Adapter.FactorEnrollmentData();
                }

                return this._factorEnrollmentData;
            }

            public void Dispose()
            {
                // Releases the reference to the shared record once the caller is done.
                this._factorEnrollmentData = null;
            }
        }

        /// <summary>
        /// In-memory counterpart of the adapter's parameter action; it looks up by factor name
        /// only, with no user.
        /// </summary>
        private class GetFactorEnrollmentParametersAction : IDisposable
        {
            private static readonly Object _locker = new Object();

            private String _factorName;
            private FactorEnrollmentParameter[] _factorEnrollmentParameters;
            private bool _executeAsyncExecuted = false;

            public GetFactorEnrollmentParametersAction(string factorName)
            {
                this._factorName = factorName;
            }

            public async Task<int> ExecuteAsync()
            {
                await Task.Run(async () =>
                {
                    await Task.Delay(new Random().Next(50, 150));
                    this._executeAsyncExecuted = true;
                    return 0;
                });

                return 0;
            }

            public FactorEnrollmentParameter[] getFactorEnrollmentParameters()
            {
                // Data only after ExecuteAsync has run and only for a factor name present in the
                // table.
                if (this._executeAsyncExecuted && FakeAdapterData.GetInstance().FactorsEnrollmentParameters.ContainsKey(this._factorName))
                {
                    lock (_locker)
                    {
                        // ToArray builds a new array each call, so callers cannot change the list
                        // held in the table through it.
                        this._factorEnrollmentParameters = FakeAdapterData.GetInstance().FactorsEnrollmentParameters[_factorName].ToArray();
                    }
                }
                else
                {
                    // Unknown factors get an empty array rather than null.
                    this._factorEnrollmentParameters = new FactorEnrollmentParameter[0];
                }

                return this._factorEnrollmentParameters;
            }

            public void Dispose()
            {
                // Drops the array reference; later getter calls build a new one.
                this._factorEnrollmentParameters = null;
            }
        }
    }
}
