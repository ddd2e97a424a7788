/*
 * Declares reads of integer and boolean settings by key name.
 */
namespace MfaFactorManagement.Policy
{
    public interface IRegistryAccess
    {
        int GetIntValue(string keyName, bool useClientBase = false);

        bool GetBoolValue(string keyName);
    }
}
