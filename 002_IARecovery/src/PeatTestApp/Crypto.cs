using System;
using System.Runtime.InteropServices;

namespace PeatTestApp
{
    /// <summary>
    /// The CryptoAPI calls (advapi32) that AdministrativeUninstaller uses to look up a cryptographic service provider.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Type 24 selects a provider type, not one named provider; the provider name argument can
        /// still narrow the choice.
        /// </summary>
        public const uint PROV_RSA_AES = 24;
        /// <summary>
        /// With this flag no key container is opened, so pszContainer has to be null.
        /// </summary>
        public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
        public const uint PP_NAME = 4;
        public const uint PP_VERSION = 5;

        /// <summary>
        /// The entry point has no A or W suffix, so with CharSet.Auto the runtime binds the W form
        /// and passes both strings as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, IntPtr pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);
    }
}
