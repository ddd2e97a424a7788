/*
 * Stores and removes a certificate credential in Windows Credential Manager, keyed by a web
 * server's host name. SetServerCertificate turns a hex thumbprint into bytes and wraps them in
 * CERT_CREDENTIAL_INFO. It marshals that into a user-name string with CredMarshalCredential and
 * writes a domain-certificate credential targeted at the host. DeleteServerCertificate removes the
 * credential by the same target. Both derive the target through GetHostFromWebServer, so the names
 * match.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;

namespace SmartCardTasks {
    internal class CredentialManager {
        /// <summary>
        /// Passed as the credential type to CredMarshalCredential to say that the buffer holds a
        /// CERT_CREDENTIAL_INFO.
        /// </summary>
        internal static int CertCredential = 0x01;


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CERT_CREDENTIAL_INFO {
            public uint cbSize;
            /// <summary>
            /// Marshaled as exactly 20 bytes, so the thumbprint string is expected to be 40 hex
            /// characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] rgbHashOfCert;
        }


        enum CRED_PERSIST : uint {
            CRED_PERSIST_SESSION = 1,
            CRED_PERSIST_LOCAL_MACHINE = 2,
            CRED_PERSIST_ENTERPRISE = 3
        }

        enum CRED_TYPE : uint {
            CRED_TYPE_GENERIC = 1,
            CRED_TYPE_DOMAIN_PASSWORD = 2,
            CRED_TYPE_DOMAIN_CERTIFICATE = 3,
            CRED_TYPE_DOMAIN_VISIBLE_PASSWORD = 4
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct Credential {
            public UInt32 flags;
            public CRED_TYPE type;
            public string targetName;
            public string comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME lastWritten;
            public UInt32 credentialBlobSize;
            public IntPtr credentialBlob;
            public CRED_PERSIST persist;
            public UInt32 attributeCount;
            public IntPtr credAttribute;
            public string targetAlias;
            public IntPtr userName;
        }

        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredWrite([In] ref Credential userCredential, [In] UInt32 flags);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredMarshalCredential(int credType, IntPtr credential, out IntPtr marshaledCredential);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CredFree([In] IntPtr buffer);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredDelete(string target, CRED_TYPE type, int flags);

        /// <summary>
        /// Converts each pair of hex digits into one byte: "0AFF" gives {0x0A, 0xFF}. An odd length
        /// such as "ABC" makes Substring(2, 2) throw, and non-hex characters make Convert.ToByte
        /// throw.
        /// </summary>
        public static byte[] StringToByteArray(String hex) {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        /// <summary>
        /// Returns the host part of an absolute URI. If the string does not parse as a URI, such as
        /// a bare host name, or if it has an empty host, the input is returned unchanged.
        /// </summary>
        internal static string GetHostFromWebServer(string web_server)
        {
            string host = null;
            try
            {
                Uri url = new Uri(web_server);
                if (!string.IsNullOrEmpty(url.Host))
                {
                    host = url.Host;
                }
                else
                {
                    host = web_server;
                }
            }
            catch (Exception)
            {
                host = web_server;
            }
            ManageCertificate.writeLog("GetHostFromWebServer : " + host);
            return host;
        }
        internal static void SetServerCertificate(string web_server, string thumbprint_str) {
            ManageCertificate.writeLog("SetServerCertificate start web_server: " + web_server + " thumbprint: " + thumbprint_str);
            try {
                byte[] thumbprint = StringToByteArray(thumbprint_str);
                string host = GetHostFromWebServer(web_server);
                CERT_CREDENTIAL_INFO certInfo = new CERT_CREDENTIAL_INFO();
                // cbSize is the marshaled size of the struct, including the fixed 20-byte hash.
                certInfo.cbSize = (uint)Marshal.SizeOf(typeof(CERT_CREDENTIAL_INFO));
                certInfo.rgbHashOfCert = thumbprint;

                IntPtr pCertInfo = Marshal.AllocHGlobal(Marshal.SizeOf(certInfo));
                // Copies the struct into unmanaged memory, because CredMarshalCredential takes a
                // pointer.
                Marshal.StructureToPtr(certInfo, pCertInfo, false);

                Credential credential = new Credential();
                credential.flags = 0;
                credential.type = CRED_TYPE.CRED_TYPE_DOMAIN_CERTIFICATE;
                credential.targetName = host;
                credential.persist = CRED_PERSIST.CRED_PERSIST_ENTERPRISE;

                //Marshal cert credential
                if (!CredMarshalCredential(CertCredential, pCertInfo, out credential.userName)) {
                    ManageCertificate.writeLog("CredMarshalCredential failed: " + Marshal.GetLastWin32Error());
                    return;
                }

                //Write cert credential to Windows Credential Manager            
                if (!CredWrite(ref credential, 0)) {
                    ManageCertificate.writeLog("CredWrite failed: " + Marshal.GetLastWin32Error());
                    return;
                }
                CredFree(credential.userName);
                ManageCertificate.writeLog("SetServerCertificate end");
                return;
            }
            catch (Exception e) {
                ManageCertificate.writeLog("fail to SetServerCertificate " + e.Message);
                ManageCertificate.writeLog(e.StackTrace);
            }
        }
        internal static void DeleteServerCertificate(string web_server) {
            ManageCertificate.writeLog("DeleteServerCertificate start web_server: " + web_server);
            // The target is derived the same way as in SetServerCertificate, so the delete names
            // the credential written there; a failure is only logged.
            if (!CredDelete(GetHostFromWebServer(web_server), CRED_TYPE.CRED_TYPE_DOMAIN_CERTIFICATE, 0)) {
                ManageCertificate.writeLog("CredDelete failed: " + Marshal.GetLastWin32Error());
            }
            ManageCertificate.writeLog("DeleteServerCertificate end");
        }
    }
}
