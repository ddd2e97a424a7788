using System.Runtime.CompilerServices;

namespace MfaFactorManagement.Model.Factors {
    /// Type of fingerprint algorithm.
    public enum EFingerprintType {
        /// Unknown type of fingerprint algorithm.
        Unknown,

        /// Secure fingerprint algorithm.
        SecureFP,

        /// Software end-point fingerprint algorithm.
        SoftFP
    }
}
