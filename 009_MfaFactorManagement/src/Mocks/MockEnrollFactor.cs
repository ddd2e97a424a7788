/*
 * Models enrolling a factor without doing it. The status holds only what callers assign
 * (unenrolled at first), and ExecuteAsync returns 0 after a delay.
 */
using GALDEZO.MFA.Adapter;
using System;
using System.Threading.Tasks;
using System.Security.Principal;
using MfaFactorManagement.Log;

namespace MfaFactorManagement.Mocks
{
    public class MockEnrollFactor : IMockEnrollFactor, IDisposable
    {
        private FactorEnrollmentStatus _enrollmentStatus = FactorEnrollmentStatus.unenrolled;

        public FactorEnrollmentStatus EnrollmentStatus
        {
            get
            {
                return (_enrollmentStatus);
            }
            set
            {
                _enrollmentStatus = value;
            }
        }

        /// <summary>
        /// The SID, factor name and UI context are all discarded.
        /// </summary>
        public MockEnrollFactor(SecurityIdentifier user_sid, String factor, UiContext context)
        {

        }

        public async Task<int> ExecuteAsync()
        {
            // Waits 3000 ms, twice the delay of the check classes, and returns 0. EnrollmentStatus
            // stays unchanged.
            return await Task.Run(async () => { await Task.Delay(3000); return 0; });
        }

        public void Dispose()
        {
        }
    }
}
