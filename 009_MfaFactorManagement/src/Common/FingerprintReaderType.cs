/*
 * Fingerprint reader kinds, Swipe and Press, with Unknown as the first, default value.
 */
namespace MfaFactorManagement.Common
{
    public enum FingerprintReaderType
    {
        Unknown,
        Swipe,
        Press
    }
}
