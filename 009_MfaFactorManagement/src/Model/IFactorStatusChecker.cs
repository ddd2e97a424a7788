/*
 * Contract for getting an engine's FactorEnrollmentStatus asynchronously, given the engine's name.
 */
using GALDEZO.MFA.Adapter;
using System.Threading.Tasks;

namespace MfaFactorManagement.Model
{
    public interface IFactorStatusChecker
    {
        Task<FactorEnrollmentStatus> StatusAsync(string engineName); 
    }
}
