/*
 * Stands in for the engine status query through one lazily created shared instance that answers
 * StatusAsync from static tables. All state is static: one table receives random statuses when the
 * type initializes, and a custom table defaults to Enrolled for every listed engine and can be
 * replaced through GetInstance. StatusAsync waits 50 to 149 ms. It then reads the random table if
 * the random flag is set and the custom table otherwise, and throws ArgumentException for an
 * engine name that is not in the chosen table.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Model;

namespace MfaFactorManagement.Mocks
{
    public class MockFactorStatusChecker : IFactorStatusChecker
    {
        private static bool _useRandomStatuses;
        private static MockFactorStatusChecker _instance;
        /// <summary>
        /// Must stay declared above _randomStatuses, because static initializers run in textual
        /// order and GetRandomStatus uses this generator.
        /// </summary>
        private static Random _rand = new Random();
        /// <summary>
        /// Each status is drawn once at type initialization, so an engine keeps the same random
        /// status for the life of the process.
        /// </summary>
        private static Dictionary<string, FactorEnrollmentStatus> _randomStatuses = new Dictionary<string, FactorEnrollmentStatus>
            {
                { "AMTLocation", GetRandomStatus() },
                { "PtdFactor_Decl", GetRandomStatus() }, 
                { "SecureBT", GetRandomStatus() }, 
                { "SecureFP", GetRandomStatus() }, 
                { "SoftFP", GetRandomStatus() },
                { "Face", GetRandomStatus() }
            };
        private static Dictionary<string, FactorEnrollmentStatus> _customStatuses;

        private MockFactorStatusChecker(bool useRandomStatuses = false)
        {
            MockFactorStatusChecker._useRandomStatuses = useRandomStatuses;

            if (!useRandomStatuses)
            {
                // An existing non-empty table, such as one supplied earlier, is kept rather than
                // reset to the defaults.
                if (_customStatuses == null || _customStatuses.Count == 0)
                {
                    _customStatuses = new Dictionary<string, FactorEnrollmentStatus>
                    {
                        { "AMTLocation",  FactorEnrollmentStatus.Enrolled },
                        { "PtdFactor_Decl",  FactorEnrollmentStatus.Enrolled }, 
                        { "SecureBT",  FactorEnrollmentStatus.Enrolled }, 
                        { "SecureFP",  FactorEnrollmentStatus.Enrolled }, 
                        { "SoftFP",  FactorEnrollmentStatus.Enrolled },
                        { "Face",  FactorEnrollmentStatus.Enrolled }
                    };
                }
            }
        }

        private static FactorEnrollmentStatus GetRandomStatus()
        {
            // Next(-1, 5) returns -1 through 4, because the upper bound is exclusive.
            int randInt = _rand.Next(-1, 5);

            // Enum.Parse accepts a numeric string, so 3 becomes "3" and then the enum value 3,
            // even if no named member has that value.
            return (FactorEnrollmentStatus)Enum.Parse(typeof(FactorEnrollmentStatus), randInt.ToString());
        }

        public static MockFactorStatusChecker GetInstance(Dictionary<string, FactorEnrollmentStatus> customStatuses = null)
        {
            if (_instance == null)
            {
                _instance = new MockFactorStatusChecker();
            }

            // A supplied table replaces the current one on every call, even after the instance
            // already exists, and affects all holders of the instance.
            if (customStatuses != null)
            {
                _customStatuses = customStatuses;
            }

            return _instance;
        }

        public async Task<FactorEnrollmentStatus> StatusAsync(string engineName)
        {
            // Simulate an async call to engine
            await Task.Delay(new Random().Next(50,150));

            if (_useRandomStatuses)
            {
                if (_randomStatuses.ContainsKey(engineName))
                {
                    return await Task.FromResult(_randomStatuses[engineName]);
                }

                throw new ArgumentException($"Engine name '{engineName}' not found");
                
            }

            if (_customStatuses != null)
            {
                if (_customStatuses.ContainsKey(engineName))
                {
                    return await Task.FromResult(_customStatuses[engineName]);
                }

                throw new ArgumentException($"Engine name '{engineName}' not found");
            }

            // Reached only when the custom table is null.
            return FactorEnrollmentStatus.EnrolledAndDeferring;
        }
    }
}
