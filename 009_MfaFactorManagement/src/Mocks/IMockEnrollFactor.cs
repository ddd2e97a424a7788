/*
 * Contract for a mock enroll factor: a settable enrollment status and an async execute that
 * returns an int.
 */
using GALDEZO.MFA.Adapter;
using System.Threading.Tasks;

namespace MfaFactorManagement.Mocks
{
    interface IMockEnrollFactor
    {
        FactorEnrollmentStatus EnrollmentStatus { get; set; }

        Task<int> ExecuteAsync();
    }
}
