/*
 * Holds the native CNG and CryptoAPI pieces used for certificate private keys: NCrypt and Win32
 * status codes, P/Invoke declarations for NCryptSignHash and CryptAcquireCertificatePrivateKey,
 * and PKCS#1 padding types for signing. NcryptOpenCertKey asks crypt32 for a CNG key handle
 * belonging to a certificate context. It reduces the result to a SecurityStatus, so callers only
 * learn whether the key could be opened, not why it could not.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace BraneVio.Models
{
    public class CryptoCNG
    {
        /// <summary>
        /// Contains all the error codes that are returned by NCrypt and commonly used cryptographic functions.
        /// </summary>
        public enum SecurityStatus
        {
            ERROR_SUCCESS = 0,
            /// <summary>
            /// Alias with the same value 0, so comparisons against either name are equivalent.
            /// </summary>
            ErrorSuccess = ERROR_SUCCESS,
            /// <summary>
            /// HRESULT-style codes exceed int.MaxValue, so unchecked casts store them as negative
            /// ints. The small values below are plain Win32 error numbers.
            /// </summary>
            NTE_PROV_DLL_NOT_FOUND = unchecked((int)0x8009001EL),
            ERROR_FILE_NOT_FOUND = unchecked((int)0x00000002L),
            ERROR_INVALID_HANDLE = unchecked((int)0x00000006L),
            ERROR_NOT_ENOUGH_MEMORY = unchecked((int)0x00000008L),
            ERROR_NO_MORE_FILES = unchecked((int)0x00000012L),
            ERROR_INVALID_PARAMETER = unchecked((int)0x00000057L),
            ERROR_BUSY = unchecked((int)0x0000006BL),
            ERROR_INSUFFICIENT_BUFFER = unchecked((int)0x0000007aL),
            ERROR_MORE_DATA = unchecked((int)0x000000EAL),
            ERROR_NO_MORE_ITEMS = unchecked((int)0x00000103L),
            ERROR_NOT_OWNER = unchecked((int)0x00000120L),
            ERROR_NO_TOKEN = unchecked((int)0x000003f0L),
            ERROR_CANCELLED = unchecked((int)0x000004c7L),
            ERROR_PRIVILEGE_NOT_HELD = unchecked((int)0x00000522L),
            ERROR_INTERNAL_ERROR = unchecked((int)0x0000054fL),
            NTE_BAD_UID = unchecked((int)0x80090001L),
            NTE_BAD_HASH = unchecked((int)0x80090002L),
            NTE_BAD_KEY = unchecked((int)0x80090003L),
            NTE_BAD_LEN = unchecked((int)0x80090004L),
            /// <summary>
            /// Shares its value with NTE_BAD_LEN, so formatting that value may print either name.
            /// </summary>
            NTE_BAD_LENGTH = unchecked((int)0x80090004L),
            NTE_BAD_DATA = unchecked((int)0x80090005L),
            NTE_BAD_SIGNATURE = unchecked((int)0x80090006L),
            NTE_BAD_VER = unchecked((int)0x80090007L),
            NTE_BAD_ALGID = unchecked((int)0x80090008L),
            NTE_BAD_FLAGS = unchecked((int)0x80090009L),
            NTE_BAD_TYPE = unchecked((int)0x8009000AL),
            NTE_BAD_KEY_STATE = unchecked((int)0x8009000BL),
            NTE_BAD_HASH_STATE = unchecked((int)0x8009000CL),
            NTE_NO_KEY = unchecked((int)0x8009000DL),
            NTE_NO_MEMORY = unchecked((int)0x8009000EL),
            NTE_EXISTS = unchecked((int)0x8009000FL),
            NTE_PERM = unchecked((int)0x80090010L),
            NTE_NOT_FOUND = unchecked((int)0x80090011L),
            NTE_DOUBLE_ENCRYPT = unchecked((int)0x80090012L),
            NTE_BAD_PROVIDER = unchecked((int)0x80090013L),
            NTE_BAD_PROV_TYPE = unchecked((int)0x80090014L),
            NTE_BAD_PUBLIC_KEY = unchecked((int)0x80090015L),
            NTE_BAD_KEYSET = unchecked((int)0x80090016L),
            NTE_PROV_TYPE_NOT_DEF = unchecked((int)0x80090017L),
            NTE_PROV_TYPE_ENTRY_BAD = unchecked((int)0x80090018L),
            NTE_KEYSET_NOT_DEF = unchecked((int)0x80090019L),
            NTE_KEYSET_ENTRY_BAD = unchecked((int)0x8009001AL),
            NTE_PROV_TYPE_NO_MATCH = unchecked((int)0x8009001BL),
            NTE_SIGNATURE_FILE_BAD = unchecked((int)0x8009001CL),
            NTE_PROVIDER_DLL_FAIL = unchecked((int)0x8009001DL),
            NTE_BAD_KEYSET_PARAM = unchecked((int)0x8009001fL),
            NTE_FAIL = unchecked((int)0x80090020L),
            NTE_SYS_ERR = unchecked((int)0x80090021L),
            NTE_SILENT_CONTEXT = unchecked((int)0x80090022L),
            NTE_INVALID_HANDLE = unchecked((int)0x80090026L),
            NTE_INVALID_PARAMETER = unchecked((int)0x80090027L),
            NTE_BUFFER_TOO_SMALL = unchecked((int)0x80090028L),
            NTE_NOT_SUPPORTED = unchecked((int)0x80090029L),
            NTE_INTERNAL_ERROR = unchecked((int)0x8009002DL),
            NTE_VALIDATION_FAILED = unchecked((int)0x80090032L),
            /// <summary>
            /// 0xC0000225 has no L suffix and is a uint literal, so it also needs the unchecked
            /// cast.
            /// </summary>
            STATUS_NOT_FOUND = unchecked((int)0xC0000225)
        }

        #region dll imports
        /// <summary>
        /// The native status is marshalled straight into SecurityStatus. pcbResult receives the
        /// number of signature bytes, and dwFlags selects the padding scheme described by
        /// pPaddingInfo.
        /// </summary>
        [DllImport("ncrypt.dll", EntryPoint = "NCryptSignHash")]
        internal static extern SecurityStatus NCryptSignHash(
        SafeNCryptKeyHandle hKey,
        IntPtr pPaddingInfo,
        [MarshalAs(UnmanagedType.LPArray)] byte[] pbHashValue,
        int cbHashValue,
        [MarshalAs(UnmanagedType.LPArray)] byte[] pbSignature,
        int cbSignature,
        out int pcbResult,
        Flags dwFlags);

        /// <summary>
        /// SetLastError is captured, but NcryptOpenCertKey reads only the bool result and discards
        /// the Win32 error code.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CryptAcquireCertificatePrivateKey", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CryptAcquireCertificatePrivateKey([In] IntPtr pCert, [In] uint dwFlags, [In] IntPtr pvReserved, out SafeNCryptKeyHandle phKey, [In, Out] ref uint pdwKeySpec, [In, Out] ref bool pfCallerFreeProv);
        #endregion
        
        /// <summary>
        /// Restricts acquisition to CNG keys. A private key reachable only through legacy CryptoAPI
        /// providers makes the call fail instead of returning a CSP handle.
        /// </summary>
        private static uint CRYPT_ACQUIRE_ONLY_NCRYPT_KEY_FLAG = 0x00040000;
        private static uint CRYPT_ACQUIRE_SILENT_FLAG = 0x00000040;

        public enum Flags
        {
            /// <summary>
            /// PKCS#1 v1.5 padding. When passed to NCryptSignHash, pPaddingInfo should point to a
            /// BCRYPT_PKCS1_PADDING_INFO naming the hash algorithm.
            /// </summary>
            BCRYPT_PAD_PKCS1 = 0x00000002,
        }

        /// <summary>
        /// The Unicode charset marshals pszAlgId as a wide-character string pointer, which is the
        /// form NCrypt reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct BCRYPT_PKCS1_PADDING_INFO
        {
            public string pszAlgId;
        }

        /// <summary>
        /// pCert is a native certificate context such as X509Certificate.Handle. Only ERROR_SUCCESS
        /// or NTE_FAIL is returned, whatever the underlying error. On success, phKey owns the
        /// acquired key handle.
        /// </summary>
        public static SecurityStatus NcryptOpenCertKey([In] IntPtr pCert, out SafeNCryptKeyHandle phKey)
        {
            // Both values are required in/out arguments of the native call; their returned
            // contents are ignored.
            uint keySpec = 0;
            bool callFreeProv = false;

            phKey = null;
            if (!CryptAcquireCertificatePrivateKey(pCert, CRYPT_ACQUIRE_ONLY_NCRYPT_KEY_FLAG, IntPtr.Zero, out phKey, ref keySpec, ref callFreeProv))
            {
                return SecurityStatus.NTE_FAIL;
            }

            return SecurityStatus.ERROR_SUCCESS;
        }
    }
}
