/*
 * Creates and removes a virtual smart card reader, and enrolls certificates for named actions,
 * keeping their state in the registry. CreateCardReader and DeleteCardReader first run an
 * ownership check and an Authenticode check on the native library. They then ask
 * IntercedeCardStatus, which starts the SCardSvr service if needed and lists readers through
 * Winscard, whether a reader already exists. EnrollCertificate resolves action and template
 * through PrepareCertEnroll and runs EnrollCertificateTask on a worker thread with a five-minute
 * limit. That task records the request id, CA URL, container and provider under the action's key,
 * which GetcertificateFromCA later reads to finish a pending request. KeysAreExpired and Clean use
 * the card delete time recorded by DeleteCardReader as a cutoff for key material.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Intel.SBA.Security.Authenticode;
using System.Threading;
using System.ServiceProcess;
using System.Diagnostics;
using Microsoft.Win32;

namespace SmartCardTasks {
    public class Calls {
        private const int CC_DEFAULTCONFIG = 0;
        /// <summary>
        /// Winscard return codes compared against SCardEstablishContext and SCardListReaders
        /// results; SCARD_W_CHV_BLOCKED is instead compared against an exception HResult in
        /// EnrollCertificateTask.
        /// </summary>
        private const uint SCARD_E_NO_SERVICE = 0x8010001D;
        private const uint SCARD_S_SUCCESS = 0;
        private const uint SCARD_E_UNKNOWN_READER = 0x80100009;
        private const uint SCARD_E_NO_READERS_AVAILABLE = 0x8010002E;
        private const uint SCARD_W_CHV_BLOCKED = 0x8010006C;
        /// <summary>
        /// Character count passed as cchDeviceInstanceId; the buffer in GetCardDeviceInstanceId is
        /// 27 bytes and the ANSI entry point uses one byte per character, so the two agree.
        /// </summary>
        private const uint INSTANCE_ID_LEN = 27;

        /// <summary>
        /// CreateCardReader treats a return of 0 as success and then reads instanceId as a UTF-16
        /// string from the buffer it passed in.
        /// </summary>
        [DllImport("MyIDJalviNia.dll", EntryPoint = "MyID_Intel_Create")]
        public static extern int MyID_Intel_Create(IntPtr friendlyName, ref bool reboot, IntPtr instanceId);

        /// <summary>
        /// Takes the instance id read back by GetCardDeviceInstanceId as a wide string; 0 means
        /// success and reboot tells whether a restart is needed.
        /// </summary>
        [DllImport("MyIDJalviNia.dll", EntryPoint = "MyID_Intel_Remove")]
        public static extern int MyID_Intel_Remove([MarshalAs(UnmanagedType.LPWStr)] String instanceId, ref bool reboot);

        /// <summary>
        /// The first argument is the scope; callers here pass IntPtr.Zero and release the context
        /// with SCardReleaseContext when done.
        /// </summary>
        [DllImport("Winscard.dll", SetLastError = true)]
        public static extern uint SCardEstablishContext(
        IntPtr dwScope,
        uint pvReserved1,
        uint pvReserved2,
        out IntPtr phContext);

        [DllImport("Winscard.dll", SetLastError = true)]
        public static extern uint SCardReleaseContext(IntPtr pContext);

        /// <summary>
        /// Called twice: once with a null buffer so pcchReaders receives the required size, then
        /// with a byte buffer of that size that receives null-terminated names followed by a final
        /// extra null.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)]
        public static extern uint SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref uint pcchReaders);

        /// <summary>
        /// ANSI variant, so the id comes back as single-byte characters and is read with
        /// PtrToStringAnsi.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardGetReaderDeviceInstanceIdA", CharSet = CharSet.Ansi)]
        //LPCTSTR szReaderName,LPSTR szDeviceInstanceId,LPDWORD cchDeviceInstanceId
        public static extern uint SCardGetReaderDeviceInstanceId(IntPtr hContext, string szReaderName, IntPtr szDeviceInstanceId, ref uint cchDeviceInstanceId);
        public static Status CreateCardReader() {
            ManageCertificate.writeLog("Start - CreateCardReader");
            try {
                // When the ownership check reports true, nothing is created and NOT_CREATED is
                // returned before the native library is touched.
                if (ManageCertificate.IsIntercedeOwnership()) {
                    return Status.NOT_CREATED;
                }
                // The signature check runs before the first call into the native DLL in this
                // method, so an unverified file ends in FAIL without being called.
                if (!Authenticode.VerifyFileTrust(AppDomain.CurrentDomain.BaseDirectory + "MyIDJalviNia.dll")) {
                    ManageCertificate.writeLog("VerifyFileTrust to MyIDJalviNia.Dll error");
                    return Status.FAIL;
                }

                /* if card is already created do not create or delete */
                Status ret = IntercedeCardStatus();
                // Any status other than NOT_CREATED is returned as-is: ALLREADY_CREATED so an
                // existing reader is not duplicated, or FAIL from the service or enumeration
                // steps.
                if (ret != Status.NOT_CREATED) {
                    return ret;
                }
                bool isNeedToRebootQuery = false;
                isNeedToRebootQuery = false;
                IntPtr friendlyNamePtr = IntPtr.Zero;
                // 54-byte unmanaged buffer that the native call fills with the instance id; it is
                // read back as UTF-16 and freed after the registry write.
                IntPtr devInstPtr = Marshal.AllocHGlobal(54);

                ManageCertificate.writeLog("call to: MyID_Intel_Create");
                // The friendly name is passed as a null pointer; the reboot flag returned here is
                // not used by this method.
                int ret2 = MyID_Intel_Create(friendlyNamePtr, ref isNeedToRebootQuery, devInstPtr);
                ManageCertificate.writeLog("MyID_Intel_Create : " + ret2);
                if (ret2 == 0) {
                    // On success the id is saved in HKLM under peatSubKey, because on systems
                    // older than Windows 8 GetCardDeviceInstanceId can only read it back from
                    // there.
                    String GenericDeviceInstanceIdW = Marshal.PtrToStringUni(devInstPtr);
                    ManageCertificate.writeLog("CreateCardReader instanceId is " + GenericDeviceInstanceIdW);
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(ManageCertificate.peatSubKey, true);
                    rk.SetValue("CardReaderDeviceInstanceId", GenericDeviceInstanceIdW, RegistryValueKind.String);
                }

                Marshal.FreeHGlobal(devInstPtr);
                ManageCertificate.writeLog("End - CreateCardReader");
                // Unlike DeleteCardReader, a requested reboot is not reflected in the returned
                // status.
                return ret2 == 0 ? Status.CREATED : Status.FAIL;
            }
            catch (Exception e) {
                ManageCertificate.writeLog("Error: " + e.Message); ManageCertificate.writeLog(e.StackTrace);
                Console.WriteLine(e.Message);

            }
            ManageCertificate.writeLog("End - CreateCardReader");
            return Status.FAIL;
        }

        public static Status DeleteCardReader() {
            ManageCertificate.writeLog("Start - DeleteCardReader");
            try {
                if (ManageCertificate.IsIntercedeOwnership()) {
                    return Status.NOT_CREATED;
                }
                if (!Authenticode.VerifyFileTrust(AppDomain.CurrentDomain.BaseDirectory + "MyIDJalviNia.dll")) {
                    ManageCertificate.writeLog("VerifyFileTrust to MyIDJalviNia.Dll error");
                    return Status.FAIL;
                }
                /* if card is already deleted do not create or delete */
                if (IntercedeCardStatus() != Status.ALLREADY_CREATED) {
                    ManageCertificate.writeLog("End - DeleteCardReader");
                    return Status.NOT_CREATED;
                }
                bool isNeedToRebootQuery = false;
                String GenericDeviceInstanceIdW = GetCardDeviceInstanceId();
                // An empty string is GetCardDeviceInstanceId's failure signal.
                if (GenericDeviceInstanceIdW == "") {
                    ManageCertificate.writeLog("did not find deviceInstanceId");
                    return Status.FAIL;
                }
                ManageCertificate.writeLog("call to: MyID_Intel_Remove");
                int ret1 = MyID_Intel_Remove(GenericDeviceInstanceIdW, ref isNeedToRebootQuery);
                if (ret1 == 0) {
                    // Records the delete time. KeysAreExpired later treats any key whose
                    // KeyCreateTime is not later than this as invalid, and Clean uses it as the
                    // cutoff.
                    ManageCertificate.SetCardDeleteTime();
                    // Success returns NEED_REBOOT when the native call asks for a restart,
                    // otherwise CREATED, the same value CreateCardReader uses for success.
                    return isNeedToRebootQuery ? Status.NEED_REBOOT : Status.CREATED;
                }
                else {
                    ManageCertificate.writeLog("call to: MyID_Intel_Remove return " + ret1);
                }
                ManageCertificate.writeLog("End - DeleteCardReader");
                return Status.FAIL;
            }
            catch (Exception e) {
                ManageCertificate.writeLog("Error:  " + e.Message);
                ManageCertificate.writeLog(e.StackTrace);
            }
            ManageCertificate.writeLog("End - DeleteCardReader");
            return Status.FAIL;
        }

        private static bool isWindows8OrHigher() {
            // Windows 8 is 6.2.9200, so Windows 7 (6.1.x) compares below it and takes the registry
            // path.
            Version osVersion = new Version(6, 2, 9200, 0);
            if ((Environment.OSVersion.Platform == PlatformID.Win32NT) && (Environment.OSVersion.Version >= osVersion)) {
                return true;
            }
            else {
                return false;
            }

        }
        /// <summary>
        /// Returns the reader's device instance id, or an empty string on every failure path
        /// reached through the catch blocks. On Windows 8 or later it asks Winscard directly;
        /// otherwise it reads the value that CreateCardReader stored in the registry.
        /// </summary>
        private static String GetCardDeviceInstanceId() {
            try {
                ManageCertificate.writeLog("Start - GetCardDeviceInstanceId");

                // The Winscard calls below need the smart card service running.
                if (StartSCardSvr() == false) {
                    return "";
                }

                if (isWindows8OrHigher()) {

                    IntPtr hContext = IntPtr.Zero;
                    uint ret = 0;
                    IntPtr phContext = IntPtr.Zero;

                    ManageCertificate.writeLog("call to: SCardEstablishContext");
                    ret = SCardEstablishContext(hContext, 0, 0, out phContext);
                    ManageCertificate.writeLog("SCardEstablishContext ret value: " + ret);
                    if (ret != SCARD_S_SUCCESS) {
                        ManageCertificate.writeLog("End - IntercedeCardStatus Status.FAIL");
                        return "";
                    }
                    String csn = "";
                    IntPtr szDeviceInstanceId = Marshal.AllocHGlobal(27);
                    UInt32 cchDeviceInstanceId = INSTANCE_ID_LEN;

                    ManageCertificate.writeLog("call to: SCardGetReaderDeviceInstanceId");
                    // The reader name is hard-coded and must match the name that
                    // IntercedeCardStatus searches for in the reader list.
                    uint ret2 = SCardGetReaderDeviceInstanceId(phContext, "Intercede Virtual Reader 0", szDeviceInstanceId, ref cchDeviceInstanceId);
                    ManageCertificate.writeLog("SCardGetReaderDeviceInstanceId : " + ret2);
                    if (ret2 == 0) {
                        csn = Marshal.PtrToStringAnsi(szDeviceInstanceId);
                        ManageCertificate.writeLog("instanceId is " + csn);
                    }
                    Marshal.FreeHGlobal(szDeviceInstanceId);
                    // The context is released whether or not the lookup succeeded; a failed lookup
                    // returns the empty csn.
                    SCardReleaseContext(phContext);
                    return csn;
                }
                else {
                    ManageCertificate.writeLog("windows 7 need to get from Registry");
                    try {
                        // If the subkey is missing, OpenSubKey yields null and the GetValue call
                        // throws; that is caught below and the method falls through to the empty
                        // result.
                        object csn = Registry.LocalMachine.OpenSubKey(ManageCertificate.peatSubKey, false).GetValue("CardReaderDeviceInstanceId");
                        return (String)csn;
                    }
                    catch {
                        ManageCertificate.writeLog("CardReaderDeviceInstanceId is not found");

                    }
                }
            }
            catch (Exception e) {
                ManageCertificate.writeLog("Error:  " + e.Message);
                ManageCertificate.writeLog(e.StackTrace);
            }
            return "";

        }

        /// <summary>
        /// Returns true if SCardSvr is already running. Otherwise it switches the service to
        /// automatic start with sc.exe, starts it, waits one second, and checks again.
        /// </summary>
        private static bool StartSCardSvr() {
            ManageCertificate.writeLog("Start - StartSCardSvr");
            try {
                ServiceController sc = new ServiceController();
                sc.ServiceName = "SCardSvr";
                if (sc.Status == ServiceControllerStatus.Running) {
                    ManageCertificate.writeLog("SCardSvr running");
                    return true;
                }
                ManageCertificate.writeLog("SCardSvr was not running");
                System.Diagnostics.Process f = System.Diagnostics.Process.Start("sc.exe", "config SCardSvr start=auto");
                // Waits at most one second for sc.exe, and its exit code is ignored; sc.Start runs
                // regardless.
                f.WaitForExit(1000); //do not use result
                sc.Start();

                // A fresh controller is created because a ServiceController caches Status until
                // Refresh is called, so reusing the old instance would report the stale state.
                sc = new ServiceController();
                sc.ServiceName = "SCardSvr";
                // Fixed one-second wait; a service slower than this to start is reported as not
                // running, and callers turn that into FAIL or an empty id.
                Thread.Sleep(1000);

                if (sc.Status == ServiceControllerStatus.Running) {
                    ManageCertificate.writeLog("SCardSvr running");
                    return true;
                }
                ManageCertificate.writeLog("SCardSvr status " + sc.Status.ToString());
            }
            catch (Exception e) {
                ManageCertificate.writeLog("SCardSvr start error " + e.Message);
                ManageCertificate.writeLog(e.StackTrace);
            }
            return false;
        }
        /// <summary>
        /// Reports NOT_CREATED when the service reports no service or no readers, or when the
        /// reader list lacks the target name. Reports ALLREADY_CREATED when the name is found or
        /// more than five readers are counted. Returns FAIL for any other Winscard error or when
        /// the service cannot be started.
        /// </summary>
        private static Status IntercedeCardStatus() {
            ManageCertificate.writeLog("Start - IntercedeCardStatus");
            if (StartSCardSvr() == false) {
                return Status.FAIL;
            }
            IntPtr hContext = IntPtr.Zero;
            uint ret = 0;
            IntPtr phContext = IntPtr.Zero;

            ManageCertificate.writeLog("call to: SCardEstablishContext");
            ret = SCardEstablishContext(hContext, 0, 0, out phContext);
            ManageCertificate.writeLog("SCardEstablishContext ret value: " + ret);
            // No-service is treated as "no virtual reader yet" rather than as an error, so
            // CreateCardReader goes on to create one.
            if (ret == SCARD_E_NO_SERVICE) {
                ManageCertificate.writeLog("SCARD_E_NO_SERVICE the first card on system");
                return Status.NOT_CREATED;
            }
            if (ret != SCARD_S_SUCCESS) {
                ManageCertificate.writeLog("End - IntercedeCardStatus Status.FAIL");
                return Status.FAIL;
            }

            UInt32 cchReadersBuffer = 0;
            int n = -1;
            char ch = '\0';
            // Size query: with a null buffer, cchReadersBuffer receives the number of bytes the
            // reader list needs.
            ret = SCardListReaders(phContext, null, null, ref cchReadersBuffer);
            ManageCertificate.writeLog("SCardListReaders ret value: " + ret);
            if (SCARD_E_NO_READERS_AVAILABLE == ret) {
                SCardReleaseContext(phContext);
                return Status.NOT_CREATED;
            }
            if (ret != SCARD_S_SUCCESS) {
                SCardReleaseContext(phContext);
                ManageCertificate.writeLog("End - SCardListReaders Status.FAIL");
                return Status.FAIL;
            }
            Byte[] bReadersBuffer = new Byte[cchReadersBuffer];
            ret = SCardListReaders(phContext, null, bReadersBuffer, ref cchReadersBuffer);
            ManageCertificate.writeLog("SCardListReaders ret value: " + ret);
            // The context is released before parsing because only the managed copy of the list is
            // used from here on.
            SCardReleaseContext(phContext);
            if (ret != SCARD_S_SUCCESS) {
                ManageCertificate.writeLog("End - SCardListReaders Status.FAIL");
                return Status.FAIL;
            }

            ASCIIEncoding enc = new ASCIIEncoding();
            // Example: the bytes "A\0BC\0\0" with size 6 yield name "A" (size becomes 4, rest
            // "BC\0\0"), then "BC" (size becomes 1, rest "\0"), and the loop stops with nCard = 2.
            string readersBuffer = enc.GetString(bReadersBuffer);
            int size = (int)cchReadersBuffer;
            int nCard = 0;
            bool foundIntercedeCard = false;
            // Stops at the empty entry that ends the multi-string, or on a match; on a match,
            // nCard includes the matching reader.
            while (readersBuffer[0] != ch) {
                nCard++;
                n = readersBuffer.IndexOf(ch);
                String name = readersBuffer.Substring(0, n);
                ManageCertificate.writeLog("found " + name);
                if (name == "Intercede Virtual Reader 0") {
                    foundIntercedeCard = true;
                    break;
                }

                size -= (name.Length + 1);
                readersBuffer = readersBuffer.Substring(n + 1, size);
            }
            // Checked before the name match, so more than five counted readers is reported as
            // ALLREADY_CREATED even when the target name was not seen.
            if (nCard > 5) {
                ManageCertificate.writeLog("End - IntercedeCardStatus number of cards found " + nCard);
                return Status.ALLREADY_CREATED;
            }
            ManageCertificate.writeLog("End - IntercedeCardStatus");
            return foundIntercedeCard == false ? Status.NOT_CREATED : Status.ALLREADY_CREATED;
        }

        /// <summary>
        /// Wipes one action's stored request and certificate state: it removes the installed
        /// certificate from the user store and deletes both key containers along with their
        /// registry values.
        /// </summary>
        private static void CleanAll(RegistryKey regkey) {
            ManageCertificate.writeLog("CleanAll");
            regkey.DeleteValue("request_id", false);
            regkey.DeleteValue("ca_url", false);
            String tumbrint = (String)regkey.GetValue("Thumbprint", null);
            if (tumbrint != null) {
                ManageCertificate.DeleteCertificateFromUserStore(tumbrint);
                regkey.DeleteValue("Thumbprint", false);
            }
            regkey.DeleteValue("ExpirationDate", false);
            // Container and provider names are read before their values are deleted, because
            // DeleteContainer needs them afterward.
            String DeviceFriendlyName = (String)regkey.GetValue("RequestContainerName");
            String ProviderName = (String)regkey.GetValue("ProviderName");
            regkey.DeleteValue("RequestContainerName", false);
            regkey.DeleteValue("RequestTemplateName", false);
            ManageCertificate.DeleteContainer(DeviceFriendlyName, ProviderName);

            String KeyContainerName = (String)regkey.GetValue("ContainerName");
            regkey.DeleteValue("ContainerName", false);
            ManageCertificate.DeleteContainer(KeyContainerName, ProviderName);
            regkey.DeleteValue("KeyCreateTime", false);
            // ProviderName is removed last because both DeleteContainer calls above use it.
            regkey.DeleteValue("ProviderName", false);
        }

        /// <summary>
        /// Returns true only when a card delete time exists, KeyCreateTime exists, and
        /// KeyCreateTime is not later than the delete time; in that case CleanAll clears the
        /// action's values as a side effect. Both values are FILETIME counts, so a KeyCreateTime
        /// equal to the delete time counts as expired.
        /// </summary>
        private static bool KeysAreExpired(string action) {
            ManageCertificate.writeLog("Start - KeysAreExpired");

            long cardDeleteTime = ManageCertificate.GetCardDeleteTime();
            if (cardDeleteTime == 0) {
                ManageCertificate.writeLog("did not get card delete time");
                return false;
            }
            ManageCertificate.writeLog("call to: OpenKey");
            var regkey = ManageCertificate.OpenKey(action);
            var val = regkey.GetValue("KeyCreateTime");
            if (val == null) {
                ManageCertificate.writeLog("KeyCreateTime was not set");
                return false;
            }
            // The cast to long requires KeyCreateTime to be stored as a QWord, which is how
            // EnrollCertificateTask writes it.
            if ((long)val > cardDeleteTime) {
                ManageCertificate.writeLog("KeyCreateTime is OK");
                return false;
            }
            ManageCertificate.writeLog("all keys are invalid");
            CleanAll(regkey);
            return true;
        }

        /// <summary>
        /// Worker-thread body for EnrollCertificate; all results go back through the shared
        /// OutData, which the caller reads only after Join succeeds. The outputs are reset first so
        /// a failed run leaves no stale values.
        /// </summary>
        private static void EnrollCertificateTask(object obj) {
            ManageCertificate.writeLog("Start - EnrollCertificate");
            OutData outData = (OutData)obj;
            outData.expirationDate = DateTime.MinValue;
            outData.request_ID = -1;
            outData.error_msg = null;
            outData.result = false;
            // A policy-server failure returns result false with error_msg left null.
            if (ManageCertificate.InitPolicyServer() == false) {
                outData.result = false;
                return;
            }
            string containerName_tmp = null;
            string ProviderName_tmp = null;
            RegistryKey rkOE = null; ;
            try {
                rkOE = ManageCertificate.OpenKey(outData.action);
                // The return value is ignored; the call matters for its side effect of clearing
                // values left over from keys invalidated by a card deletion before a new request
                // is built.
                KeysAreExpired(outData.action);
                ManageCertificate.writeLog("call to: updateEnrollCertificateRegs");

                ManageCertificate.writeLog("call to: CreateCertRequestMessage");

                string certReq = ManageCertificate.CreateCertRequestMessage(outData.template, outData.action, out containerName_tmp, out ProviderName_tmp);

                ManageCertificate.writeLog("call to: OpenKey");
                // Written as a FILETIME QWord right after the key request is created, so
                // KeysAreExpired can compare it with the card delete time.
                rkOE.SetValue("KeyCreateTime", DateTime.Now.ToFileTime(), RegistryValueKind.QWord);
                ManageCertificate.writeLog("call to: SendCertificateRequest");
                // ca_url is passed by reference, and the value stored below is whatever
                // SendCertificateRequest leaves in it.
                outData.request_ID = ManageCertificate.SendCertificateRequest(certReq, outData.template, ref outData.ca_url);

                // These values let GetcertificateFromCA retry the download later if the
                // certificate is not issued immediately.
                rkOE.SetValue("request_id", outData.request_ID);
                rkOE.SetValue("ca_url", outData.ca_url);
                rkOE.SetValue("RequestContainerName", containerName_tmp);

                rkOE.SetValue("RequestTemplateName", outData.template);
                rkOE.SetValue("ProviderName", ProviderName_tmp);

                ManageCertificate.writeLog("call to: DownloadAndInstallCert");
                // If the certificate installs now, request_ID is reset to -1 so the caller sees no
                // pending request. Otherwise the id is kept and result is still true, meaning the
                // request is pending.
                if (ManageCertificate.DownloadAndInstallCert(outData.action, outData.request_ID, outData.ca_url, outData.webserver, out outData.expirationDate) == true) {
                    outData.request_ID = -1;
                }

                ManageCertificate.writeLog("End - EnrollCertificate");
                outData.result = true;
                return;
            }
            catch (Exception e) {
                ManageCertificate.writeLog("EnrollCertificate error " + e.Message);
                ManageCertificate.writeLog(e.StackTrace);
                //cleanup
                if (rkOE != null) {
                    rkOE.DeleteValue("KeyCreateTime", false);
                }
                ManageCertificate.DeleteContainer(containerName_tmp, ProviderName_tmp);
                if (rkOE != null) {
                    rkOE.DeleteValue("RequestContainerName", false);
                    rkOE.DeleteValue("RequestTemplateName", false);
                    rkOE.DeleteValue("request_id", false);
                    rkOE.DeleteValue("ca_url", false);
                    rkOE.DeleteValue("ProviderName", false);
                }
                // The unchecked cast is needed because the constant exceeds int.MaxValue; this
                // error gets a message naming the action, and any other error passes its own
                // message through.
                if (e.HResult == unchecked((int)SCARD_W_CHV_BLOCKED)) {
                    outData.error_msg = "authentication of action " + outData.action + " failed";
                    ManageCertificate.writeLog(outData.error_msg);
                }
                else {
                    outData.error_msg = e.Message;
                }
            }
            ManageCertificate.writeLog("End - EnrollCertificate");

        }
        /// <summary>
        /// Shared between EnrollCertificate and its worker thread: action, template, ca_url and
        /// webserver go in, while request_ID, expirationDate, error_msg and result come out.
        /// </summary>
        private class OutData {
            public int request_ID;
            public DateTime expirationDate;
            public string error_msg;
            public bool result;
            public string template;
            public string action;
            public string ca_url;
            public bool interactive;
            public string webserver;
        }
        public static bool EnrollCertificate(string action, string template, string ca_url, bool interactive, string webserver, out int request_ID, out DateTime expirationDate, out string error_msg) {
            expirationDate = DateTime.MinValue;
            request_ID = -1;
            error_msg = null;
            // PrepareCertEnroll may fill in the template from the action or the action from the
            // template through its ref parameters.
            if (PrepareCertEnroll(ref action, ref template, out error_msg) == false) {
                return false;
            }

            // The template can still be empty here, for example when the action is "none" or no
            // template is registered for the action.
            if (string.IsNullOrEmpty(template)) {
                error_msg = "Template name most be set or find by policy";
                return false;
            }
            OutData outData = new OutData {
                action = action,
                template = template,
                ca_url = ca_url,
                interactive = interactive,
                webserver = webserver
            };

            var myThread = new Thread(EnrollCertificateTask);
            myThread.Start(outData);
            // The worker thread has five minutes; only after a successful Join are the OutData
            // results copied out.
            if (myThread.Join(TimeSpan.FromMinutes(5))) {
                error_msg = outData.error_msg;
                request_ID = outData.request_ID;
                expirationDate = outData.expirationDate;
                return outData.result;
            }
            else {
                ManageCertificate.writeLog("EnrollCertificate timeout");
                // On timeout the whole process exits with code 1, so the return below does not
                // run.
                Environment.Exit(1);
                return false;
            }
        }
        public static bool GetcertificateFromCA(string action, string webserver, out DateTime expirationDate, out string error_msg) {
            ManageCertificate.writeLog("Start - GetcertificateFromCA");

            expirationDate = DateTime.MinValue;
            if (string.IsNullOrEmpty(action)) {
                error_msg = "action or templete must be set";
                return false;
            }
            // Keys older than the last card deletion have already been cleared by KeysAreExpired,
            // so a new request has to be sent.
            if (KeysAreExpired(action)) {
                ManageCertificate.writeLog("Keys are expired need to create a new certificate request");
                error_msg = "Keys are expired";
                return false;
            }
            RegistryKey regkey = ManageCertificate.OpenKey(action);
            String ca_url = (String)regkey.GetValue("ca_url");
            var request_ID = regkey.GetValue("request_id");
            var Thumbprint = regkey.GetValue("Thumbprint");
            // With no stored request id, a Thumbprint means the certificate was already installed;
            // otherwise no request was ever sent.
            if (request_ID == null) {
                if (Thumbprint != null) {
                    ManageCertificate.writeLog("error_msg: certificate already installed");
                    error_msg = "certificate already installed";
                }
                else {
                    error_msg = "you need to send certificate enrollment request before";
                    ManageCertificate.writeLog("error_msg: you need to send certificate enrollment request before");
                }
                ManageCertificate.writeLog("End - GetcertificateFromCA");
                return false;
            }
            error_msg = null;
            try {
                ManageCertificate.writeLog("call to: DownloadAndInstallCert");
                // request_id was stored from an int, which the registry keeps as a DWORD, so it
                // reads back as an int.
                if (ManageCertificate.DownloadAndInstallCert(action, (int)request_ID, ca_url, webserver, out expirationDate) == false) {
                    ManageCertificate.writeLog("error_msg: the certificate was not issued yet");
                    error_msg = "the certificate was not issued yet";

                }
                // Returns true even when the certificate is not issued yet; in that case error_msg
                // carries the pending message, so callers must check it as well.
                return true;
            }
            catch (Exception e) {
                ManageCertificate.writeLog("GetcertificateFromCA error " + e.Message);
                ManageCertificate.writeLog(e.StackTrace);
                error_msg = e.Message;
            }
            ManageCertificate.writeLog("End - GetcertificateFromCA");
            return false;
        }
        /// <summary>
        /// Copies every value with its original kind, then recurses into each subkey. CreateSubKey
        /// opens a subkey that already exists, so values with the same names are overwritten.
        /// </summary>
        private static void CopyTo(RegistryKey src, RegistryKey dst) {
            // copy all values                  
            foreach (string valueName in src.GetValueNames()) {
                dst.SetValue(valueName, src.GetValue(valueName),
                    src.GetValueKind(valueName));
            }

            // process all subkeys using recursion
            foreach (string subkeyName in src.GetSubKeyNames()) {
                using (RegistryKey oldKey = src.OpenSubKey(subkeyName, false)) {
                    RegistryKey newKey = dst.CreateSubKey(subkeyName);
                    CopyTo(oldKey, newKey);
                }
            }
        }


        /// <summary>
        /// Needs at least one of action or template, and "none" returns true at once. Otherwise it
        /// opens the provider context: an action is set with flag 1 and, if no template was given,
        /// the template is looked up in HKLM; a template alone is set with flag 2 and the action is
        /// read back. The result comes from the last provider call, and a failed registry lookup
        /// does not change it.
        /// </summary>
        public static bool PrepareCertEnroll(ref string action_name, ref string template_name, out string error_msg) {
            ManageCertificate.writeLog("start - PrepareCertEnroll");
            bool ret = false;
            error_msg = null;
            IntPtr phProv = IntPtr.Zero;

            if (string.IsNullOrEmpty(action_name) && string.IsNullOrEmpty(template_name)) {
                error_msg = "Error - action (-a) or template (-t) must be set";
                ManageCertificate.writeLog(error_msg);
                ManageCertificate.writeLog("end - PrepareCertEnroll");
                return false;
            }
            if (action_name == "none") {
                ManageCertificate.writeLog("action is none");
                ManageCertificate.writeLog("end - PrepareCertEnroll");
                return true;
            }

            if (ManageCertificate.CryptAcquireContext(ref phProv, null,
                "Intel IPT CSP - Non-Exportable Keys", 24u, 0xF0000000u) == false) {
                error_msg = " CryptAcquireContext for Intel IPT CSP - Non-Exportable Keys error";
                ManageCertificate.writeLog(error_msg);
                ManageCertificate.writeLog("end - PrepareCertEnroll");
                return false;
            }

            // When both names are given, the action path is taken and the template is kept as
            // passed.
            if (!string.IsNullOrEmpty(action_name)) {
                byte[] cBytes = System.Text.Encoding.ASCII.GetBytes(action_name);
                ret = ManageCertificate.CryptSetProvParam(phProv, 93u, cBytes, 1);
                if (ret == false) {
                    error_msg = "fail to set action: " + action_name;
                    ManageCertificate.writeLog(error_msg);
                }
                else {
                    if (string.IsNullOrEmpty(template_name)) {
                        try {
                            string item = "SOFTWARE\\Intel\\JalviNia\\Engine\\DataMirror\\Actions\\" + action_name;
                            RegistryKey rk = Registry.LocalMachine.OpenSubKey(item);
                            if (rk == null) {
                                ManageCertificate.writeLog("cannot find template by action from path " + item);
                            }
                            else {
                                // If the value is absent, template_name becomes null, and
                                // EnrollCertificate rejects it afterward.
                                template_name = (String)rk.GetValue("CERTIFICATE_TEMPLATE_NAME");
                                if (!string.IsNullOrEmpty(template_name)) {
                                    ManageCertificate.writeLog("found template: " + template_name  + " by action: " + action_name );
                                }
                            }
                        }
                        catch (Exception e) {
                            ManageCertificate.writeLog("cannot find template by action error: " + e.Message);
                        }
                    }
                }

            }
            else {
                byte[] cBytes = System.Text.Encoding.ASCII.GetBytes(template_name);
                ret = ManageCertificate.CryptSetProvParam(phProv, 93u, cBytes, 2);
                if (ret == true) {
                    StringBuilder sb = new StringBuilder(100);
                    uint len = 100;
                    // ret now reflects this read; the action is read from a buffer of 100
                    // characters.
                    ret = ManageCertificate.CryptGetProvParam(phProv, 93u, sb, ref len, 0);
                    action_name = sb.ToString();
                    if (!string.IsNullOrEmpty(action_name)) {
                        ManageCertificate.writeLog("found action: " + action_name + " by templat: " + template_name);
                    }
                }
                else {
                    error_msg = "fail to set action by template: " + template_name;
                }
            }
            // Every path after a successful CryptAcquireContext reaches this release.
            ManageCertificate.CryptReleaseContext(phProv, 0);
            ManageCertificate.writeLog("end - PrepareCertEnroll");
            return ret;
        }
        /// <summary>
        /// Moves per-user settings from HKCU\Intel\JalviNia to HKCU\Software\Intel\Intel
        /// Authenticate, then removes the old key and the Intel parent when it is left empty.
        /// </summary>
        public static void Upgrade() {
            // Copies HKCU\Intel\JalviNia into HKCU\Software\Intel\JalviNia, deletes the old tree,
            // then deletes HKCU\Intel if it has become empty; errors are only logged.
            ManageCertificate.writeLog("Start - Upgrade");
            try {
                RegistryKey oldInts = Registry.CurrentUser.OpenSubKey("Intel\\JalviNia");
                if (oldInts != null) {
                    ManageCertificate.writeLog("Upgrade copy");
                    RegistryKey ints = Registry.CurrentUser.CreateSubKey("Software\\Intel\\JalviNia");
                    CopyTo(oldInts, ints);
                    // The source handle is closed before its tree is deleted.
                    oldInts.Close();
                    ManageCertificate.writeLog("Upgrade delete old");
                    Registry.CurrentUser.DeleteSubKeyTree("Intel\\JalviNia");
                    oldInts = Registry.CurrentUser.OpenSubKey("Intel");
                    if (oldInts != null) {
                        // The parent is removed only when it holds no subkeys and no values, so
                        // other data under it is left in place.
                        if (oldInts.GetSubKeyNames().Length == 0 && oldInts.GetValueNames().Length == 0) {
                            oldInts.Close();
                            Registry.CurrentUser.DeleteSubKey("Intel");
                        }
                    }
                }
                else {
                    ManageCertificate.writeLog("Upgrade not needed");
                }

            }
            catch (Exception e) {
                ManageCertificate.writeLog("Upgrade error " + e.Message);
                ManageCertificate.writeLog(e.StackTrace);
            }
            ManageCertificate.writeLog("End - Upgrade");
        }

        /// <summary>
        /// With full set, the current time is the cutoff passed to each action's cleanup; otherwise
        /// the cutoff is the recorded card delete time.
        /// </summary>
        public static void Clean(bool full) {
            ManageCertificate.writeLog("Start - Clean");
            try {
                string[] keys = ManageCertificate.GetAllActions();
                long cardDeleteTime = 0;
                if (full) {
                    ManageCertificate.writeLog("do full clean set cardDeleteTime to now");
                    cardDeleteTime = DateTime.Now.ToFileTime();
                }
                else {
                    cardDeleteTime = ManageCertificate.GetCardDeleteTime();
                }

                RegistryKey rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Intel\\JalviNia\\SmartCardTasks");
                foreach (String k in keys) {
                    ManageCertificate.CleanAction(k, cardDeleteTime, rk);
                }
                // cleanTime is written only after every action has been processed; an exception
                // skips it.
                rk.SetValue("cleanTime", DateTime.Now.ToFileTime(), RegistryValueKind.QWord);
            }
            catch (Exception e) {
                ManageCertificate.writeLog("Clean error " + e.Message);
                ManageCertificate.writeLog(e.StackTrace);
            }
            ManageCertificate.writeLog("End - Clean");
        }
    }
}
