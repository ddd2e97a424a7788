/*
 * Lists the outcomes a configuration file load can report, from OK through corruption, deletion,
 * signature and certificate failures, to a partial load.
 */
using System.Security.Cryptography;
using AuthenticateProfileEditor.Model;

namespace AuthenticateProfileEditor.Helper
{
    public enum ConfigurationFileLoadStatus
    {
        OK,
        Corrupted,
        Deleted,
        BadSignature,
        InvalidSignature,
        InvalidCertificate,
        OfflineRevocation,
        UntrustedRoot,
        LocalizedVersionNotOK,
        NotCodeSigning,
        CertExpired,
        Partial
    }
}
