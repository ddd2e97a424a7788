/*
 * Reads boolean and integer values by key name.
 */
namespace MfaFactorManagement.Policy
{
    public interface IRegistryAccess
    {
        bool GetBoolValue(string keyName);
        /// <summary>
        /// Callers that omit useClientBase pass false.
        /// </summary>
        int GetIntValue(string keyName, bool useClientBase = false);
    }
}
