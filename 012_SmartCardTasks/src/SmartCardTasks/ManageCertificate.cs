/*
 * Drives certificate enrollment for smart-card keys through the Windows certificate enrollment COM
 * objects and the legacy CryptoAPI. It keeps per-action state under the current-user registry key
 * returned by OpenKey. The static constructor opens an append-mode log that every writeLog call
 * uses, and InitPolicyServer must load st_policyServer before CreateCertRequestMessage runs.
 * CreateCertRequestMessage builds a base64 PKCS#10 request and reports the key's container and
 * provider, SendCertificateRequest submits it to a CA offering the template and returns the
 * request id, and DownloadAndInstallCert later retrieves and installs the issued certificate,
 * records it and removes the previous certificate and key. CleanAction drops the stored state of
 * actions whose keys predate the card deletion time or that the machine policy no longer lists.
 */
using CERTCLILib;
using CERTENROLLLib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.ServiceProcess;
using System.Globalization;
using System.Net.NetworkInformation;

namespace SmartCardTasks
{
    partial class ManageCertificate
    {
        /// <summary>
        /// Machine policy key that holds CardDeleteTime, which GetCardDeleteTime reads and
        /// SetCardDeleteTime writes.
        /// </summary>
        internal static string peatSubKey = @"SOFTWARE\Policies\Intel\Intel IPT with PKI";
        /// <summary>
        /// Flag and parameter values for the advapi32 CryptoAPI imports below. CRYPT_VERIFYCONTEXT
        /// | CRYPT_SILENT opens a provider without a named container and without any UI.
        /// </summary>
        public const uint CRYPT_SILENT = 0x00000040;
        private const uint CRYPT_DELETEKEYSET = 0x00000010;
        private const int PP_ENUMCONTAINERS = 2;
        public const int PROV_RSA_FULL = 1;
        public const uint PROV_RSA_AES = 24;
        public const int ERROR_MORE_DATA = 0x000000EA;
        public const int ERROR_NO_MORE_ITEMS = 0x00000103;
        public const int CRYPT_FIRST = 1;
        public const int CRYPT_NEXT = 2;
        public const int CRYPT_MACHINE_KEYSET = (0x00000020);
        public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;        

        public const uint PP_MFA_POLICY_ID = 0x0000005D;
        public const uint PP_MFA_POLICY_ID_ACTION_FLAG = 1;
        public const uint PP_MFA_POLICY_ID_TEMPLATE_FLAG = (1 << 1);

        /// <summary>
        /// When a template lists exactly one of these provider names, CreateCertRequestMessage
        /// builds the request straight from the template.
        /// </summary>
        internal const string IntelEnhancedProviderName = "Intel IPT CSP - Non-Exportable Keys";
        internal const string IntelStrongProviderName = "Intel IPT CSP - Exportable Keys";
        internal const string IntelKSPEnhancedProviderName = "Intel IPT Non-Exportable Key Storage Provider";
        
        /// <summary>
        /// Reader name set on the request's private key when the template allows the smart card
        /// providers.
        /// </summary>
        internal const string IntercedeReaderName = "Intercede Virtual Reader 0";

        /// <summary>
        /// Passed as 0 both to GetConfig (the default CA) and to Reset (start enumeration at index
        /// 0) in SendCertificateRequest.
        /// </summary>
        private const int CC_DEFAULTCONFIG = 0;
        private const int CC_UIPICKCONFIG = 0x1;

        /// <summary>
        /// Encodings for CCertRequest Submit and GetCertificate. CR_OUT_CHAIN asks for the full
        /// chain rather than the single certificate.
        /// </summary>
        private const int CR_IN_BASE64 = 0x1;
        private const int CR_IN_FORMATANY = 0;
        private const int CR_IN_PKCS10 = 0x00000100;

        /// <summary>
        /// Dispositions returned by Submit and RetrievePending. SendCertificateRequest accepts both
        /// issued and under-submission.
        /// </summary>
        private const int CR_DISP_ISSUED = 3;
        private const int CR_DISP_REJECTED = 2;
        private const int CR_DISP_UNDER_SUBMISSION = 5;
        private const int CR_OUT_BASE64 = 0x1;
        private const int CR_OUT_CHAIN = 0x100;
        /// <summary>
        /// Property id and type for GetCAProperty, used to read the templates a CA offers as
        /// newline-separated text.
        /// </summary>
        private const int CR_PROP_TEMPLATES = 29;
        private const int PROPTYPE_STRING = 4;

        /// <summary>
        /// Shared enrollment policy. It stays null until InitPolicyServer assigns it, and
        /// CreateCertRequestMessage passes it to both request initializers.
        /// </summary>
        private static IX509EnrollmentPolicyServer st_policyServer = null;
        /// <summary>
        /// Log writer opened by the static constructor. If opening fails it stays null, and the
        /// catch blocks in the log methods silently drop every write.
        /// </summary>
        private static StreamWriter file;
        private static CultureInfo date_format = new CultureInfo("en-us");

        /// <summary>
        /// With CharSet.Auto and no exact spelling, the marshaler binds the Unicode entry point on
        /// current Windows, so container and provider names are passed as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext")]
        public static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);

        /// <summary>
        /// Raw-buffer overload used to enumerate containers. pdwDataLen is in/out: the buffer size
        /// goes in and the written length comes out.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptGetProvParam", SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, int dwParam, IntPtr pbData, ref int pdwDataLen, int dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptGetProvParam", SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptSetProvParam", SetLastError = true)]
        public static extern bool CryptSetProvParam(IntPtr hProv, uint dwParam, byte[] data, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Administrators log under the common application data folder. Other users log under local
        /// application data, with a fallback built from the profile path when that folder resolves
        /// empty. Any failure here is swallowed and leaves file null, so logging problems never
        /// stop the type from initializing.
        /// </summary>
        static ManageCertificate()
        {
            try
            {
                string log_folder;
                if (IsAdministrator())
                {
                    log_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Intel\\PKIEnrolCertificate";
                }
                else
                {
                    string local_d = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (String.IsNullOrEmpty(local_d))
                    {
                        local_d = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\Local";
                    }
                    log_folder = local_d + "\\Intel\\PKIEnrolCertificate";
                }
                if (!Directory.Exists(log_folder))
                {
                    Directory.CreateDirectory(log_folder);
                }
                string log_path = log_folder + "\\SmartCardUtilsLogs.log";
                // Rotation example: a 1,500,000-byte log exceeds 1048576, so it is renamed to
                // SmartCardUtilsLogs.log.old and a new log starts. An existing .old is deleted
                // first because File.Move does not overwrite.
                if (File.Exists(log_path) && new FileInfo(log_path).Length > (1048576))
                {
                    //log size > 1 MB
                    string log_path_old = log_path + ".old";
                    if (File.Exists(log_path_old))
                    {
                        File.Delete(log_path_old);
                    }
                    File.Move(log_path, log_path_old);
                }
                // FileMode.Append keeps entries from earlier runs and creates the file if it is
                // missing.
                file = new StreamWriter(new FileStream(log_path, FileMode.Append));
                writeLogHaeder();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Marks each run with user, process id and bitness, so entries from different runs and
        /// processes in one shared log can be told apart.
        /// </summary>
        private static void writeLogHaeder()
        {
            try
            {
                file.WriteLine("========================== Start run ==================================");
                file.WriteLine("User: " + Environment.UserDomainName + "\\" + Environment.UserName);
                file.WriteLine("pid: " + Process.GetCurrentProcess().Id);
                file.WriteLine("Is64BitOperatingSystem: " + Environment.Is64BitOperatingSystem.ToString());
                file.WriteLine("Is64BitProcess: " + Environment.Is64BitProcess.ToString());
                file.Flush();
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Flushes after every line so entries reach disk immediately. Any error, including a null
        /// writer, is swallowed.
        /// </summary>
        public static void writeLog(string data)
        {
            try
            {
                file.WriteLine(DateTime.Now.ToString() + "    " + data);
                file.Flush();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Reads the FILETIME QWORD written by SetCardDeleteTime. A missing key or value makes the
        /// dereference or unboxing throw and yields 0, so in CleanAction no non-negative
        /// KeyCreateTime counts as older than the card.
        /// </summary>
        internal static long GetCardDeleteTime()
        {
            try
            {
                return  (long) Registry.LocalMachine.OpenSubKey(peatSubKey, false).GetValue("CardDeleteTime");
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns false unconditionally, so the ownership check in CreateCertRequestMessage never
        /// throws.
        /// </summary>
        internal static bool IsIntercedeOwnership()
        {
            return false;
        }


        /// <summary>
        /// Stamps the card deletion time as a FILETIME QWORD, which CleanAction compares with each
        /// action's KeyCreateTime. It also removes CardReaderDeviceInstanceId, with no error if
        /// that value is absent. The policy key must already exist and be writable under HKLM.
        /// </summary>
        internal static void SetCardDeleteTime()
        {
            RegistryKey update_reg = Registry.LocalMachine.OpenSubKey(peatSubKey, true);


            update_reg.SetValue("CardDeleteTime", DateTime.Now.ToFileTime(), RegistryValueKind.QWord);
            update_reg.DeleteValue("CardReaderDeviceInstanceId", false);
        }


        /// <summary>
        /// CreateSubKey opens or creates the key, so callers get a writable key even for an action
        /// never stored before.
        /// </summary>
        internal static RegistryKey OpenKey(string action_name)
        {
            return (Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Intel\JalviNia\SmartCardTasks\" + action_name));

        }

        /// <summary>
        /// Names of the stored actions are the subkey names. If the parent key is missing, the
        /// exception is logged and an empty array is returned.
        /// </summary>
        internal static string[] GetAllActions()
        {
            try
            {
                return Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Intel\JalviNia\SmartCardTasks", false).GetSubKeyNames();
            }
            catch (Exception e)
            {
                writeLog("GetAllActions Error: " + e.Message);
            }
            return new string[0];
        }

        /// <summary>
        /// Counts containers on the card through the base smart card CSP. The first
        /// CryptGetProvParam call, with a null buffer, only probes. The loop then reads one name
        /// per call, switching from CRYPT_FIRST to CRYPT_NEXT after the first success, and stops at
        /// the first failure. For three containers it succeeds three times, fails on the fourth
        /// call and returns 3. A failed open or probe returns 0.
        /// </summary>
        private static int NumberKeyContainers()
        {
            writeLog("Start NumberKeyContainers");
            int iSize = 0;
            int iCount = 0;
            IntPtr hProv = IntPtr.Zero;
            if (!CryptAcquireContext(ref hProv, null, "Microsoft Base Smart Card Crypto Provider", PROV_RSA_FULL, CRYPT_VERIFYCONTEXT | CRYPT_SILENT))
            {
                writeLog("CryptAcquireContext error :" + Marshal.GetLastWin32Error());
                return 0;
            }
            IntPtr pbData = Marshal.AllocHGlobal(1024);
            iSize = 1024;
            int selection = CRYPT_FIRST;
            if (!CryptGetProvParam(hProv, PP_ENUMCONTAINERS, IntPtr.Zero, ref iSize, selection))
            {
                int i = Marshal.GetLastWin32Error();
                writeLog("CryptGetProvParam error :" + i);
                Marshal.FreeHGlobal(pbData);
                CryptReleaseContext(hProv, 0);
                return 0;
            }

            while (true)
            {
                // Reinitialize this on every loop.
                iSize = 1024;

                if (!CryptGetProvParam(hProv, PP_ENUMCONTAINERS, pbData, ref iSize, selection))
                {
                    break;
                }

                selection = CRYPT_NEXT;
                iCount++;
            }

            Marshal.FreeHGlobal(pbData);

            CryptReleaseContext(hProv, 0);

            writeLog("NumberKeyContainers is " + iCount);
            return iCount;
        }

        /// <summary>
        /// Loads the Active Directory enrollment policy for the user context with Kerberos and
        /// keeps it in st_policyServer, and the reload option forces a fresh load. On failure it
        /// logs and returns false. st_policyServer may already hold the new object at that point,
        /// even though its policy was not loaded.
        /// </summary>
        internal static bool InitPolicyServer()
        {
            try
            {
                writeLog("InitPolicyServer CX509EnrollmentPolicyActiveDirectory");
                st_policyServer = (IX509EnrollmentPolicyServer)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("91F39027-217F-11DA-B2A4-000E7BBB2B09"))); //CX509EnrollmentPolicyActiveDirectory
                st_policyServer.Initialize("ldap:", null, X509EnrollmentAuthFlags.X509AuthKerberos, false, X509CertificateEnrollmentContext.ContextUser);
                st_policyServer.SetCredential(0, X509EnrollmentAuthFlags.X509AuthKerberos, null, null);
                st_policyServer.LoadPolicy(X509EnrollmentPolicyLoadOption.LoadOptionReload);
                return true;
            }
            catch (Exception e)
            {
                writeLog("InitPolicyServer error " + e.Message);
                writeLog(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Tests the current token's role membership. Under UAC, a non-elevated administrator is
        /// not in the role, so that user's log goes to the per-user folder.
        /// </summary>
        private static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        /// <summary>
        /// Builds a PKCS#10 request for the named template and returns it base64-encoded, with the
        /// new key's container and provider names in the out parameters. The template's provider
        /// list picks the path: the smart card providers, or a single provider from the constants
        /// above, go through InitializeFromTemplate. Any other list first creates a 2048-bit legacy
        /// key-exchange key and initializes from that key. The method throws when the card holds 20
        /// or more containers, or when no container or provider name results.
        /// </summary>
        internal static string CreateCertRequestMessage(string template_name, string action, out string container_name, out string providerName)
        {
            writeLog("Start CreateCertRequestMessage action: " + action + " template: " + template_name);
            container_name = null;
            IX509CertificateTemplate objTemplate = GetTemplate(template_name);

            writeLog("objPkcs10 - CreateInstance");
            IX509CertificateRequestPkcs10V2 objPkcs10 = (IX509CertificateRequestPkcs10V2)Activator.CreateInstance(Type.GetTypeFromProgID("X509Enrollment.CX509CertificateRequestPkcs10"));
            // Starts empty, so a template without a provider list fails both the set test and the
            // single-provider test.
            string[] provider_names = new string [0];
            try
            {
                provider_names = objTemplate[EnrollmentTemplateProperty.TemplatePropCryptoProviders];
            }
            catch (Exception e1)
            {
                writeLog("cannot get TemplatePropCryptoProviders from template" + e1.Message);
            }
            SortedSet<string> provider_names_set = new SortedSet<string>(provider_names);
            
            bool isIntercede = provider_names_set.Contains("Microsoft Base Smart Card Crypto Provider") || provider_names_set.Contains("Microsoft Smart Card Key Storage Provider");
            
            if (isIntercede)
            {
                writeLog("creating key on Intercede Virtual Reader 0");
                if (IsIntercedeOwnership())
                {
                    throw new Exception("Intercede Ownership on cerate certificate");
                }
                // Greater than 19 means a count of 20 throws and 19 passes.
                if (NumberKeyContainers() > 19)
                {
                    throw new Exception("card is full of keys");
                }
            }
            bool createKsp = isIntercede;
            
            // Applies only when exactly one provider is listed. A template listing two of these
            // names takes the explicit-key path.
            if (!createKsp && provider_names.Length == 1)
            {
                string proivder = provider_names[0];
                if (proivder == IntelEnhancedProviderName || proivder == IntelStrongProviderName || proivder == IntelKSPEnhancedProviderName) 
                {
                    createKsp = true;
                }
            }


            if (createKsp)
            {
               writeLog("objPkcs10.InitializeFromTemplate");
                objPkcs10.InitializeFromTemplate(X509CertificateEnrollmentContext.ContextUser, st_policyServer, objTemplate);
                // Silent suppresses enrollment UI only for the smart card providers.
                objPkcs10.Silent = isIntercede;

            }else
            {
                // The key is created before the request is initialized, so the request is tied to
                // this specific key in the provider named by IntelEnhancedProviderName, with the
                // UI protection flag set.
                CX509PrivateKey privateKey = (CX509PrivateKey)Activator.CreateInstance(Type.GetTypeFromProgID("X509Enrollment.CX509PrivateKey"));
                CCspInformation ccspinfo = (CCspInformation)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new System.Guid("884E2007-217D-11DA-B2A4-000E7BBB2B09"))); //CCspInformation
                CCspInformations ccspinfos = (CCspInformations)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new System.Guid("884E2008-217D-11DA-B2A4-000E7BBB2B09"))); //CCspInformations
                ccspinfo.InitializeFromName("Intel IPT CSP - Non-Exportable Keys");
                ccspinfos.Add(ccspinfo);
                privateKey.Length = 2048;
                privateKey.KeySpec = X509KeySpec.XCN_AT_KEYEXCHANGE;
                privateKey.MachineContext = false;
                privateKey.CspInformations = ccspinfos;
                privateKey.KeyProtection = X509PrivateKeyProtection.XCN_NCRYPT_UI_PROTECT_KEY_FLAG;
                privateKey.LegacyCsp = true;
                privateKey.ProviderName = "Intel IPT CSP - Non-Exportable Keys";
                privateKey.Create();



                writeLog("objPkcs10.InitializeFromPrivateKeyTemplate");
                objPkcs10.InitializeFromPrivateKeyTemplate(X509CertificateEnrollmentContext.ContextUser, privateKey, st_policyServer, objTemplate);
            }

            // The reader name is set on the request's key before CreateRequest runs.
            if(isIntercede)
            {
                objPkcs10.PrivateKey.ReaderName = IntercedeReaderName;
            }

            string hash_name = null;
            try
            {
                hash_name = objTemplate[EnrollmentTemplateProperty.TemplatePropHashAlgorithm];
                writeLog("TemplatePropHashAlgorithm :" + hash_name);

            }
            catch (Exception e2)
            {
                writeLog("TemplatePropHashAlgorithm can not be read ex:" + e2.Message);

            }
            // An empty or unreadable hash property falls back to SHA256, looked up as a hash
            // algorithm OID by name.
            if (String.IsNullOrEmpty(hash_name))
            {
                //force hash to be sha256
                writeLog("setting HashAlgorithm to SHA256");
                CObjectId objObjectId = (CObjectId)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2000-217D-11DA-B2A4-000E7BBB2B09"))); //CObjectId

                objObjectId.InitializeFromAlgorithmName(ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID, ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY, AlgorithmFlags.AlgorithmFlagsNone, "SHA256");

                objPkcs10.HashAlgorithm = objObjectId;

            }

            CX509Enrollment objEnroll = (CX509Enrollment)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new System.Guid("884E2046-217D-11DA-B2A4-000E7BBB2B09"))); //CX509Enrollment
            writeLog("objEnroll.InitializeFromRequest");

            objEnroll.InitializeFromRequest(objPkcs10);
            writeLog("bjEnroll.CreateRequest");
            // CreateRequest encodes the request. Only after this call are the key's container and
            // provider names read back.
            String requestString = ((IX509Enrollment2)objEnroll).CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);
            container_name = objPkcs10.PrivateKey.ContainerName;
            if (String.IsNullOrEmpty(container_name))
            {
                throw new Exception("did not get container name");
            }
            writeLog("objPkcs10.PrivateKey.ContainerName: " + objPkcs10.PrivateKey.ContainerName);
            providerName = objPkcs10.PrivateKey.ProviderName;
            if (String.IsNullOrEmpty(providerName))
            {
                throw new Exception("did not get provider name");
            }
            writeLog("objPkcs10.PrivateKey.ProviderName: " + objPkcs10.PrivateKey.ProviderName);
            
            // Reading ReaderName can throw for keys without a reader, so this logging step ignores
            // any error.
            try
            {
                if (!string.IsNullOrEmpty(objPkcs10.PrivateKey.ReaderName))
                {
                    writeLog("objPkcs10.PrivateKey.ReaderName: " + objPkcs10.PrivateKey.ReaderName);
                }
            }
            catch
            { }
            writeLog("End CreateCertRequestMessage");
            return requestString;

        }


        /// <summary>
        /// Submits the base64 request to a CA, returns the request id and writes the accepting CA
        /// back into ca_url. With an empty ca_url it collects the default configuration plus every
        /// enumerated one that differs from the default; otherwise only the given CA is tried. The
        /// first CA whose disposition is issued or under submission wins. When no CA accepts, the
        /// method throws with an error message.
        /// </summary>
        internal static int SendCertificateRequest(string message, string template, ref string ca_url)
        {
            writeLog("Start SendCertificateRequest");
            List<string> ca_urls = new List<string>();
            if (String.IsNullOrEmpty(ca_url))
            {
                writeLog("Start SendCertificateRequest");
                CCertConfig objCertConfig = (CCertConfig)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("372FCE38-4324-11D0-8810-00A0C903B83C"))); //CCertConfig
                String bstrConfig = objCertConfig.GetConfig(CC_DEFAULTCONFIG);

                ca_urls.Add(bstrConfig);
                // Reset returns the number of configurations. Each Next moves to the following
                // one, and its Config field gives the CA string.
                int iCA = objCertConfig.Reset(CC_DEFAULTCONFIG);
                for (int index = 0; index < iCA; index++)
                {
                    objCertConfig.Next();
                    string bstrNextConfig = objCertConfig.GetField("Config");
                    if (bstrNextConfig != bstrConfig)
                    {
                        ca_urls.Add(bstrNextConfig);
                    }
                }

            }else
            {
                ca_urls.Add(ca_url);
            }

            writeLog("looking for template : " + template);
            CCertRequest objCertRequest = (CCertRequest)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("98AFF3F0-5524-11D0-8812-00A0C903B83C"))); //CCertRequest

            String error_message = null;

            foreach (string ca in ca_urls)
            {
                var disposition = -1;
                try
                {
                    writeLog("ca: " + ca);
                    // Case-insensitive search for the name followed by a newline, so user does not
                    // match inside users\n.
                    if (objCertRequest.GetCAProperty(ca, CR_PROP_TEMPLATES,0,PROPTYPE_STRING,0).ToLower().IndexOf(template.ToLower() + "\n") == -1)
                    {
                        writeLog("the template was not found in " + ca);
                        continue; // not this CA.
                    }

                    disposition = objCertRequest.Submit(CR_IN_BASE64, message, String.Empty, ca);
                }catch(Exception ex)
                {
                    writeLog("call to continue. ");
                    writeLog("MS Exception: " + ex.ToString());
                    continue;
                }
                writeLog("iDisposition: " + disposition);
                switch (disposition)
                {
                    case CR_DISP_ISSUED:
                    case CR_DISP_UNDER_SUBMISSION:
                        ca_url = ca;
                        writeLog("End SendCertificateRequest");
                        return objCertRequest.GetRequestId();
                    default:
                        // Only the message from the first CA that refused is kept.
                        if (error_message == null)
                        {
                            writeLog("Error: " + objCertRequest.GetDispositionMessage() + "last Status: " + objCertRequest.GetLastStatus());
                            error_message = objCertRequest.GetDispositionMessage() + "last Status: " + objCertRequest.GetLastStatus();
                        }
                        continue;
                }
            }
            if(error_message == null)
            {
                error_message = "the template is not avalable on any CA";
                writeLog("Error: " + error_message);
            }
            else 
            {
                writeLog("Error: No CA was available" );
                error_message = "No CA was available";
            }

          
            writeLog("End SendCertificateRequest");
            throw new Exception(error_message);
        }

        /// <summary>
        /// Deletes a key container, trying CryptoAPI first. A silent open checks that the container
        /// exists, the handle is released, and a second open with CRYPT_DELETEKEYSET deletes it. If
        /// the first open fails, the name is tried as a CNG key. A null name does nothing, and
        /// errors are logged rather than thrown.
        /// </summary>
        internal static void DeleteContainer(string name,string provider_name)
        {
            
            try
            {
                if (name !=null )
                {
                    writeLog("delete Container " + name + " ,provider " + provider_name);
                    IntPtr hProv = IntPtr.Zero;

                    if (!CryptAcquireContext(ref hProv, name, provider_name, PROV_RSA_FULL,  CRYPT_SILENT))
                    {
                        if (DeleteCngContainer(name, provider_name))
                        {
                            return;
                        }
                        writeLog("delete Container was not found");

                        return;
                    }
                    // The probe handle is released here because a CRYPT_DELETEKEYSET call returns
                    // no usable handle.
                    CryptReleaseContext(hProv, 0);
                    hProv = IntPtr.Zero;

                    if (CryptAcquireContext(ref hProv, name, provider_name, PROV_RSA_FULL, CRYPT_SILENT | CRYPT_DELETEKEYSET))
                    {
                        writeLog("delete Container success");
                    }
                    else
                    {
                        writeLog("delete Container fail error:" +  Marshal.GetLastWin32Error());
                    }
                }

            }catch (Exception e)
            {
                writeLog("fail to remove Container " + e.Message);
                writeLog(e.StackTrace);
            }

        }

        /// <summary>
        /// Returns true only when the key existed in the named CNG provider and was deleted. A
        /// missing key or any exception returns false, and DeleteContainer then logs that the
        /// container was not found.
        /// </summary>
        private static bool DeleteCngContainer(string name, string provider_name)
        {
            try
            {
                System.Security.Cryptography.CngProvider provider = new System.Security.Cryptography.CngProvider(provider_name);
                if (!System.Security.Cryptography.CngKey.Exists(name, provider, System.Security.Cryptography.CngKeyOpenOptions.Silent))
                {
                    return false;
                }
                System.Security.Cryptography.CngKey.Open(name, provider, System.Security.Cryptography.CngKeyOpenOptions.Silent).Delete();
                writeLog("delete Container success");
                return true;
            }
            catch (Exception e)
            {
                writeLog("delete Container by key storage provider fail " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Polls request requestId at ca_url. When the request is issued, it installs the chain for
        /// the user, records thumbprint, expiry as FILETIME, container and template for the action,
        /// then removes the previous certificate and container and sets the browser policy. A
        /// rejection or a failed install throws, and any other disposition, such as still pending,
        /// returns false.
        /// </summary>
        internal static bool DownloadAndInstallCert(string action, int requestId, string ca_url, string webserver, out DateTime expirationDate)
        {
            writeLog("Start DownloadAndInstallCert");
            RegistryKey regkey = OpenKey(action);

            // Read before anything is overwritten, so the old certificate and key can be removed
            // once the new one is installed.
            string old_thumbprint = (string)regkey.GetValue("Thumbprint", null);
            string old_container_name = (string)regkey.GetValue("ContainerName", null);

            writeLog("old Thumbprint is " + (String.IsNullOrEmpty(old_thumbprint) ? "null" : old_thumbprint));

            expirationDate = DateTime.MinValue;
            CCertRequest objCertRequest = (CCertRequest)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("98AFF3F0-5524-11D0-8812-00A0C903B83C"))); //CCertRequest

                int iDisp = objCertRequest.RetrievePending(requestId, ca_url);

                if (iDisp == CR_DISP_ISSUED)
                {
                    regkey.DeleteValue("request_id", false);
                    String pstrCert = objCertRequest.GetCertificate(CR_OUT_BASE64 | CR_OUT_CHAIN);

                    CX509Enrollment objEnroll = (CX509Enrollment)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new System.Guid("884E2046-217D-11DA-B2A4-000E7BBB2B09"))); //CX509Enrollment
                    objEnroll.Initialize(X509CertificateEnrollmentContext.ContextUser);

                    try
                    {
                    // AllowUntrustedRoot lets installation proceed even when the chain's root is
                    // not trusted on this machine.
                    objEnroll.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedRoot, pstrCert, EncodingType.XCN_CRYPT_STRING_BASE64, null);
                    }
                    catch (Exception e)
                    {
                        writeLog("Error: Can't install certificate (check if create smart card reader needed). \nException: " + e.Message);
                        throw new Exception("Can't install certificate (check if create smart card reader needed). \nException: " + e.Message);

                    }

                    writeLog("objCertRequest.GetCertificate");


                    // Without CR_OUT_CHAIN this returns only the end-entity certificate, whose
                    // thumbprint identifies it in the store.
                    var cert = new X509Certificate2(Convert.FromBase64String(objCertRequest.GetCertificate(CR_OUT_BASE64)));

                    writeLog("Thumbprint is " + cert.Thumbprint);
                    regkey.SetValue("Thumbprint", cert.Thumbprint);
                    // GetExpirationDateString gives local time in the current culture, and
                    // DateTime.Parse reads it back with that same culture.
                    expirationDate = DateTime.Parse(cert.GetExpirationDateString());
                    regkey.SetValue("ExpirationDate", expirationDate.ToFileTime(), RegistryValueKind.QWord);
                    // Promotes RequestContainerName and RequestTemplateName to the current
                    // ContainerName and TemplateName and deletes the request copies.
                    regkey.SetValue("ContainerName", (string)regkey.GetValue("RequestContainerName"));
                    regkey.DeleteValue("RequestContainerName", false);
                    regkey.SetValue("TemplateName", (string)regkey.GetValue("RequestTemplateName"));
                    regkey.DeleteValue("RequestTemplateName", false);
                    if (old_thumbprint != null)
                    {
                        DeleteCertificateFromUserStore(old_thumbprint);
                    }
                    string old_provider_name = (string)regkey.GetValue("ProviderName");
                    DeleteContainer(old_container_name, old_provider_name);

                    SetBrowserPolicy(webserver, cert.Issuer, cert.Thumbprint, regkey);

                    writeLog("End DownloadAndInstallCert");
                    return true;
                }
                else if (iDisp == CR_DISP_REJECTED)
                {
                    regkey.DeleteValue("request_id");
                    writeLog("Error: The certificate request rejected. ");
                    throw new Exception("The certificate request rejected.");
                }

                writeLog("End DownloadAndInstallCert");
                return false;

        }

        /// <summary>
        /// Stores the issuer's first RDN and the web server on the action key, then registers the
        /// certificate for that server with CredentialManager. For issuer CN=Example CA, O=Org, the
        /// first part CN=Example CA splits into CN and Example CA and is stored as "CN":"Example
        /// CA". An empty webserver does nothing, and errors are logged and swallowed.
        /// </summary>
        internal static void SetBrowserPolicy(string webserver, string issuer, string thumbprint, RegistryKey regkey)
        {
            try
            {
                writeLog("SetBrowserPolicy");


                if (String.IsNullOrEmpty(webserver))
                {
                    writeLog("no Browser Policy to set");
                    return;
                }
                writeLog("webserver : " + webserver);
                writeLog("cert.Issuer : " + issuer);

                string[] parts = issuer.Split(new char[] { ',' })[0].Split(new char[] { '=' });

                string key = parts[0];
                string value = parts[1];
                writeLog(key + " , issuer : " + value);
                regkey.SetValue("Issuer", "\"" + key + "\":\"" + value + "\"");
                regkey.SetValue("WebServer", webserver);
                CredentialManager.SetServerCertificate(webserver, thumbprint);
            }
            catch (Exception e)
            {
                writeLog("cannot set Browser Policy error: " + e.Message);
            }

        }

        /// <summary>
        /// Removes the first certificate in the current user's personal store with a matching
        /// thumbprint. No match leaves the store unchanged, and failures are only logged.
        /// </summary>
        internal static void DeleteCertificateFromUserStore(string thumbprint)
        {
            try
            {

                writeLog("look certificate with " + thumbprint + " to remove from user store");
                X509Store userStore = new X509Store(StoreLocation.CurrentUser);
                userStore.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection userCertificates = userStore.Certificates.Find(
                            X509FindType.FindByThumbprint, thumbprint, false);


                if (userCertificates.Count > 0)
                {
                    X509Certificate2 cert = userCertificates[0];
                    userStore.Remove(cert);
                    userStore.Close();
                    writeLog("certificate was removed");
                }
            }
            catch (Exception e)
            {
                writeLog("fail to remove old certificate " + e.Message);
                writeLog(e.StackTrace);
            }
        }

        /// <summary>
        /// Removes an action when its KeyCreateTime is older than cardDeleteTime, or when the
        /// machine DataMirror policy no longer lists it; otherwise the action is kept. Removal
        /// deletes its user-store certificate and server certificate mapping, then deletes the
        /// action's subtree from update_reg, which is expected to contain the action as a subkey. A
        /// missing KeyCreateTime counts as 0, so any positive cardDeleteTime removes that action.
        /// </summary>
        internal static void CleanAction(string action, long cardDeleteTime, RegistryKey update_reg )
        {
            try
            {
                writeLog("look on action " + action);
                RegistryKey regkey = OpenKey(action);
                bool remove_action = false;

                long keyCreateTime = 0;
                object o = regkey.GetValue("KeyCreateTime");
                if (o == null)
                {
                    writeLog("KeyCreateTime was not set");
                }
                else
                {

                    keyCreateTime = (long)o;
                }

                writeLog("KeyCreateTime : " + keyCreateTime + " cardDeleteTime :" + cardDeleteTime);
                if (keyCreateTime < cardDeleteTime)
                {
                    remove_action = true;
                    writeLog("key is expired");
                }
                // Example: KeyCreateTime 100 and cardDeleteTime 200 remove the action even if the
                // policy lists it. With KeyCreateTime 300, the policy lookup decides.
                if (!remove_action && Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel\JalviNia\Engine\DataMirror\Actions\" + action, false) != null)
                {
                    writeLog("action was : found in policy");
                    return;
                }
                object v  = regkey.GetValue("Thumbprint");
                if (v!=null)
                {
                    DeleteCertificateFromUserStore((string)v);
                }else
                {
                    writeLog("thumbprint was not found");
                }
                object w = regkey.GetValue("WebServer");
                if (w!=null)
                {
                    CredentialManager.DeleteServerCertificate((string)w);
                }
                else
                {
                    writeLog("web_server was not found");
                }
                update_reg.DeleteSubKeyTree(action);

            }catch (Exception e)
            {
                writeLog("fail to CleanAction " + e.Message);
                writeLog(e.StackTrace);
            }
        }
    }
}
