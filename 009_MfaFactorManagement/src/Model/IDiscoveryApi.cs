using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Model.Actions;
using MfaFactorManagement.Model.Factors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace MfaFactorManagement.Model
{
    /// <summary>
    /// Policy lists and single-factor lookup are synchronous; the adapter queries return tasks and
    /// must be awaited.
    /// </summary>
    public interface IDiscoveryApi
    {
        /// <summary>
        /// Obtains the FactorEnrollmentData for a given factor.
        /// </summary> 
        /// <param name="factorName">The factor name.</param>
        /// <returns>The enrollment data of the given factor.</returns>
        Task<FactorEnrollmentData> GetFactorEnrollmentDataFromAdapter(String factorName);

        /// <summary>
        /// Returns the currently accessible factors in policy (per user)
        /// </summary>
        /// <returns>A list of factors as instantiated by the discovery api</returns>
        List<AFactor> FactorsFromPolicy();

        /// <summary>
        /// Synchronous lookup of a single factor by name, unlike the adapter queries below.
        /// </summary>
        AFactor GetFactor(String factorName);

        /// <summary>
        /// Returns the currently defined actions in the policy
        /// </summary>
        /// <returns>a list of actions as instantiated by the discovery api</returns>
        List<AAction> ActionsFromPolicy();

        /// <summary>
        /// Asynchronous query for the factor data tied to one policy action, selected by action
        /// name.
        /// </summary>
        Task<PolicyActionFactorsData> GetPolicyActionFactorsDataFromAdapter(string actionName);

        /// <summary>
        /// Obtains an array of FactorEnrollmentParameter for a given factor.
        /// </summary>
        /// <param name="factorName">The factor name.</param>
        /// <returns>An array of FactorEnrollmentParameter as defined in the RTE.Adapter
        /// specification. Each element describes how to enroll a given factor. </returns>
        Task<FactorEnrollmentParameter[]> GetFactorEnrollmentParametersFromAdapter(string factorName);
    }
}
