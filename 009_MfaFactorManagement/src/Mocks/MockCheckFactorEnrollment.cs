/*
 * Models an enrollment check for one user and factor without performing one. The constructor keeps
 * neither argument, EnrollmentStatus returns only what a caller last set (unenrolled at first),
 * and ExecuteAsync just waits.
 */
using GALDEZO.MFA.Adapter;
using System;
using System.Security.Principal;
using System.Threading.Tasks;

namespace MfaFactorManagement.Mocks
{
    public class MockCheckFactorEnrollment : IDisposable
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
        public MockCheckFactorEnrollment(SecurityIdentifier user_sid, String factor)
        {

        }

        public async Task<int> ExecuteAsync()
        {
            // Waits 1500 ms on a pool thread, then completes with 0. The status is never changed
            // by the call.
            return await Task.Run(async () => { await Task.Delay(1500); return 0; });
        }

        public void Dispose()
        {
        }
    }
}
