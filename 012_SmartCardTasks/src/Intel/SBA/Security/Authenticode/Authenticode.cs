using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Intel.SBA.Security.Authenticode
{
    /// <summary>
    /// Checks a file's Authenticode signature through WinVerifyTrust before the file is loaded.
    /// </summary>
    public static class Authenticode
    {
        /// <summary>
        /// The generic Authenticode policy: it checks the signature, the file hash and the chain to
        /// a trusted root.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_VERIFY = 1;
        private const uint WTD_STATEACTION_CLOSE = 2;

        /// <summary>
        /// Unicode marshaling passes the path as the wide string the API expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WINTRUST_FILE_INFO
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WINTRUST_DATA
        {
            /// <summary>
            /// The API reads cbStruct to tell which fields the caller filled in, so it must be the
            /// marshaled size.
            /// </summary>
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public uint dwUIChoice = WTD_UI_NONE;
            public uint fdwRevocationChecks = WTD_REVOKE_NONE;
            public uint dwUnionChoice = WTD_CHOICE_FILE;
            /// <summary>
            /// Points at unmanaged memory that must stay allocated across both WinVerifyTrust
            /// calls.
            /// </summary>
            public IntPtr pFile;
            public uint dwStateAction = WTD_STATEACTION_VERIFY;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public uint dwProvFlags = 0;
            public uint dwUIContext = 0;
            public IntPtr pSignatureSettings = IntPtr.Zero;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In, Out] WINTRUST_DATA pWVTData);

        /// <summary>
        /// True only when the file exists and WinVerifyTrust accepts its signature and the chain to
        /// a trusted root; an unsigned, altered or missing file is not trusted.
        /// </summary>
        public static bool VerifyFileTrust(string fileName)
        {
            FileCertInfo info = new FileCertInfo { FileExist = File.Exists(fileName) };
            if (!info.FileExist)
            {
                return false;
            }
            WINTRUST_DATA data = new WINTRUST_DATA();
            data.pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            // fDeleteOld is false because the block is fresh from AllocHGlobal, with nothing in it
            // to free.
            Marshal.StructureToPtr(new WINTRUST_FILE_INFO { pcwszFilePath = fileName }, data.pFile, false);
            try
            {
                // Only 0 means trusted. Any other result, such as unsigned, a bad hash or an
                // untrusted root, gives false.
                info.IsSign = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, data) == 0;
                // The verify step keeps state that only a close call releases.
                data.dwStateAction = WTD_STATEACTION_CLOSE;
                // Runs even after a failed verify. Its own result is ignored.
                WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, data);
            }
            finally
            {
                // Frees the path string that StructureToPtr copied, which has to happen before the
                // block holding its pointer is released.
                Marshal.DestroyStructure(data.pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(data.pFile);
            }
            return info.IsSign;
        }
    }
}
