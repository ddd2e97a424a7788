/*
 * Satisfies the enrollment-factor and IDisposable contracts with members that all throw
 * NotSupportedException, including both status accessors and Dispose.
 */
using System;
using System.Threading.Tasks;
using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Mocks
{
    public class MockEnrollPtdFactor : IMockEnrollFactor, IDisposable
    {
        public FactorEnrollmentStatus EnrollmentStatus
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public Task<int> ExecuteAsync()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            throw new NotSupportedException();
        }
    }
}
