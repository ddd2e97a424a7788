/*
 * Checks the local machine and network for the licensing client. It reads a build number from the
 * registry and compares it with a minimum version, and it looks up two Windows services by service
 * name. It posts a SOAP health check to a remote server, first without a proxy and then with the
 * default one, and it runs an external tool to parse a re-key line from its output. Every method
 * is static and queries the system afresh on each call, so no state is shared between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using Microsoft.Win32;

namespace DiscoveryTool.DataAccess
{
    class IclsUtils
    {
        public const string ICLS_REG_KEY_PATH = @"SOFTWARE\\Intel\\iCLS Client\\Version";
        public const string ICLS_REG_VALUE_NAME = "buildNumber";
        public const string ICLS_ICLS_SVC_NAME = "Intel(R) Capability Licensing Service TCP IP Interface";
        public const string ICLS_TPMP_SVC_NAME = "Intel(R) TPM Provisioning Service";
        /// <summary>
        /// Group 1 captures everything on the line after the label and the whitespace that follows
        /// it; IsRekeySupported reads only that group.
        /// </summary>
        private const string MEINFO_REKEY_PATTERN = "Platform is re-key capable\\s+(.*)";
        private const string MINIMAL_ICLS_VERSION = "1.47.715.0";


        public static bool IsIclsRunning()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(ICLS_REG_KEY_PATH);
            if (key == null) return false;
            object buildNumber = key.GetValue(ICLS_REG_VALUE_NAME);

            if (buildNumber == null) return false;

            Version currVer = new Version(buildNumber as string);

            Version minVer = new Version(MINIMAL_ICLS_VERSION);

            return minVer.CompareTo(currVer) <= 0;
        }
        public static bool isIclsSvcInstalled()
        {
            // Matches the service key name exactly, using ordinal and case-sensitive string
            // equality, not the display name. No match leaves null, which gives false.
            System.ServiceProcess.ServiceController ICLSsvc = ServiceController.GetServices().FirstOrDefault(s => ICLS_ICLS_SVC_NAME == s.ServiceName);
            return (ICLSsvc != null);
        }
        public static bool isTpmpSvcInstalled()
        {
            System.ServiceProcess.ServiceController TPMPsvc = ServiceController.GetServices().FirstOrDefault(s => ICLS_TPMP_SVC_NAME == s.ServiceName);
            return (TPMPsvc != null);
        }
        public static bool isTpmpSvcRunning()
        {
            System.ServiceProcess.ServiceController TPMPsvc = ServiceController.GetServices().FirstOrDefault(s => ICLS_TPMP_SVC_NAME == s.ServiceName);
            // The null test must come first, so a missing service gives false instead of reading
            // Status on null.
            return (TPMPsvc !=null && (TPMPsvc.Status == ServiceControllerStatus.Running));
        }

        /// <summary>
        /// Posts a fixed envelope and returns true only when the reply body contains a result
        /// element equal to 0. Any exception returns false, including DNS or connection failures
        /// and a WebException from GetResponse on an HTTP error status.
        /// </summary>
        private static bool performHealthCheck(bool autoProxyDetect)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://ias.vendor.example");
                if (!autoProxyDetect)
                {
                    // A null Proxy sends the request directly; leaving the default lets the
                    // request use the system proxy settings.
                    request.Proxy = null;
                }

                string xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:int=\"http://ps.upgrades.vendor.example/\"><s:Body><int:HealthCheck><int:healthCheckParameter>0</int:healthCheckParameter></int:HealthCheck></s:Body></s:Envelope>";
                byte[] buffer = Encoding.ASCII.GetBytes(xml);
                request.Method = "POST";
                request.ContentType = "text/xml";
                // ContentLength must be set before GetRequestStream is opened, and it must equal
                // the bytes written; ASCII gives one byte per character here.
                request.ContentLength = buffer.Length;
                using (Stream postData = request.GetRequestStream())
                {
                    postData.Write(buffer, 0, buffer.Length);
                }
                string resp = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()).ReadToEnd();
                if (resp.Contains("<ps1:HealthCheckResult>0</ps1:HealthCheckResult>"))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public enum IclsServerConnectionResult
        {
            SUCCESS = 0,
            SUCCESS_PROXY = 1,
            FAILURE = 2
        }

        /// <summary>
        /// The direct attempt runs first, so SUCCESS_PROXY means the direct request failed and the
        /// proxied one worked. Both failing gives FAILURE.
        /// </summary>
        public static IclsServerConnectionResult TestIclsServerConnection()
        {
            if (performHealthCheck(false))
            {
                return IclsServerConnectionResult.SUCCESS;
            }
            if (performHealthCheck(true))
            {
                return IclsServerConnectionResult.SUCCESS_PROXY;
            }
            return IclsServerConnectionResult.FAILURE;

        }

        /// <summary>
        /// Starts the tool without the shell so its standard output can be redirected, then
        /// searches the whole output for the re-key line. When the line is missing, Groups[1].Value
        /// is empty and the result is false.
        /// </summary>
        public static bool IsRekeySupported()
        {
            Process p = new System.Diagnostics.Process()
            {
                StartInfo =
                {
                    FileName = "MEInfoWin.exe",
                    Arguments = "",
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            p.Start();
            // Reading all output before WaitForExit keeps the child from blocking on a full pipe.
            // The 10-second wait only bounds the time after the output stream has closed.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(10000);
            Regex regex = new Regex(MEINFO_REKEY_PATTERN);

            Match match = regex.Match(output);
           
            if (match.Groups[1].Value.Contains("True"))
            {
                return true;
            }

            return false;
        }

    }
}
