/*
 * Declares stdcall entry points into a native attestation DLL that take byte buffers with explicit
 * sizes, return an AttestationStatus and record the last Win32 error for
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using System.Runtime.Serialization.Json;
using System.Net.Http;

namespace BackendAttestationUtilityNativeMethods
{
    /// <summary>
    /// Contains NativeMethods to Dll operations
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The string is marshaled as ANSI with best-fit mapping off, so characters without an ANSI
        /// equivalent are not swapped for look-alikes; resultsSize is passed by reference so the
        /// native side can update it.
        /// </summary>
        [DllImport("AttestationSupportModuleDll.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, BestFitMapping = (false), EntryPoint = "VerifyAttestationResponseTextBased", CharSet = CharSet.Ansi)]
        internal static extern AttestationStatus VerifyAttestationResponseTextBased(byte[] attestData, UInt32 attestDataSize, string verificationData, byte[] results,ref UInt32 resultsSize);

        /// <summary>
        /// The caller allocates attestBuildResData; its size goes in by reference and can be
        /// rewritten.
        /// </summary>
        [DllImport("AttestationSupportModuleDll.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "BuildAttestationRequest")]
        internal static extern AttestationStatus BuildAttestationRequest(byte[] attestBuildReqData, UInt32 attestBuildReqDataSize, byte[] attestBuildResData, ref UInt32 attestBuildResDataSize);


        /// <summary>
        /// There is no output buffer, so the by-reference UInt32 is the only value returned besides
        /// the status.
        /// </summary>
        [DllImport("AttestationSupportModuleDll.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "ExtractGroupIDFromAttestationData")]
        internal static extern AttestationStatus ExtractGroupIDFromAttestationData(byte[] attestBuildReqData, UInt32 attestBuildReqDataSize, ref UInt32 attestBuildResDataSize);

    }
}
