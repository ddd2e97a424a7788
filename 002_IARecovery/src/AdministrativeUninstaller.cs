/*
 * Restarts Windows services and processes, dumps registry subtrees and queries CryptoAPI
 * providers, returning the results as log text or writing them to the shared Logger. Every service
 * stop or start goes through CommandService, which gets from an executor object the controller,
 * the status required before acting, the status to wait for afterwards and a message format.
 * RestartProcess chains KillProcess into startProcess: the killed Process object, with its
 * StartInfo.FileName filled in, is handed back so the same executable can be relaunched.
 * GetRegData walks a registry key recursively, listing its values and checking any FILELOCALE
 * subkey it meets.
 */
using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IA_Recovery
{
    // This class holds methods that require administrative privilege. Trying to run it fails due to the UAC.
    class AdministrativeUninstaller : AppletUninstaller
    {
        public AdministrativeUninstaller(string appletId, string friendlyName)
            : base(appletId, friendlyName)
        {
            
        }

        #region ServiceManager

        /// <summary>
        /// Stops and then starts the service through the same controller. Each step acts only when
        /// the service's status matches that executor's BeforeActionStatus, so a step that doesn't
        /// apply adds nothing to the log.
        /// </summary>
        public static string RestartService(string serviceName)
        {
            string log = string.Empty;

            using (ServiceController service = new ServiceController(serviceName))
            {
                log += StopService(service);
                log += StartService(service);
            }

            return log;
        }

        /// <summary>
        /// Kills the processes with this name one at a time and returns the first one seen to exit
        /// within 500 ms, leaving any later same-named processes running. It returns null when no
        /// process matches, none exits in time, or an exception stops the loop.
        /// </summary>
        public static Process KillProcess(string processName, string defaultPath, bool startOnlyOne = true) 
        {
            List<ProcessStartInfo> processList = new List<ProcessStartInfo>();
            string log = string.Empty;
            try
            {
                {
                    Process[] processes = Process.GetProcessesByName(processName);
                    foreach(Process process in processes)
                    {
                        log += string.Format("Stopping process {0} ... ", process.ProcessName);
                       
                        // FileName is filled in so that startProcess can later relaunch this
                        // object with Process.Start(). When the main module path can't be read,
                        // defaultPath is used instead.
                        if(string.IsNullOrWhiteSpace(process.StartInfo.FileName)) 
                        {
                            try
                            {
                                process.StartInfo.FileName = process.MainModule.FileName;
                            }
                            catch (Exception)
                            {
                                process.StartInfo.FileName = defaultPath;
                            }

                        }

                        processList.Add(process.StartInfo );
                        process.Kill( );
                        // A process that hasn't exited after this pause is skipped, and the loop
                        // moves on to the next one.
                        Thread.Sleep(500);
                        if (process.HasExited) 
                        {
                            log += "Success.\n";
                            Logger.Instance.AddEntry(log);
                            return process;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log = log + e.Message + "\n";
            }

            Logger.Instance.AddEntry(log);
            return null;
        }

        /// <summary>
        /// Takes one of two paths. A non-null process is restarted from its own StartInfo, but only
        /// when no process with that name is running. A null process means nothing was killed, so
        /// defaultPath is launched with no arguments.
        /// </summary>
        public static bool startProcess(Process process, string processName, string defaultPath, bool startOnlyOne = true) 
        {
            string log = string.Empty;
            try
            {
                if (process != null)
                {

                    log += string.Format("Attempting to start process {0}. ", process.ProcessName);
                    if (Process.GetProcessesByName(process.ProcessName).Length == 0)
                    {
                        log += string.Format("Starting with process object {0} ... ", process.ProcessName);
                        process.Start();

                    }
                    else
                    {
                        log += string.Format("Process already active");
                    }
                }
                else
                {
                    // This path returns true as soon as Process.Start returns and never checks
                    // that the process is running. An exception here skips the return, and the
                    // method then gives false.
                    log += string.Format("{0} isn't running, starting from default path {1}... ",
                                    processName, defaultPath);
                    Process.Start(defaultPath, "");
                    Logger.Instance.AddEntry(log);
                    return true;   
                }
            }
            catch (Exception e)
            {
                log = log + e.Message + "\n";
            }

            // This returns true whenever a same-named process exists, including the "already
            // active" case. When false is returned, the collected log is dropped without being
            // written.
            if (process != null && Process.GetProcessesByName(process.ProcessName).Length != 0) 
            {
                log += "Success.\n";
                Logger.Instance.AddEntry(log);
                return true;
            }
            else
                return false;
            
        }
        public static bool RestartProcess(string processName, string defaultPath, bool startOnlyOne = true) 
        {
           // When KillProcess returns null, startProcess falls back to launching defaultPath.
           return  startProcess( KillProcess(processName ,defaultPath, startOnlyOne), processName, defaultPath, startOnlyOne);
        
        }

        /// <summary>
        /// Runs the executor's action only when the service is in the executor's
        /// BeforeActionStatus, then waits up to 15 seconds for AfterActionStatus. When the status
        /// doesn't match at the start, the result is an empty string.
        /// </summary>
        public static string CommandService(IServiceCommandExecutor commandExecuter)
        {
            string log = string.Empty;
            try
            {
                
                TimeSpan timeout = TimeSpan.FromMilliseconds(15000);

                  // handle stop only if the service is running
                  if (commandExecuter.serviceController.Status == commandExecuter.BeforeActionStatus)
                  {
                      // The executor's message is a format string, and {0} receives the service
                      // name.
                      log += string.Format(commandExecuter.message, commandExecuter.serviceController.ServiceName);

                      commandExecuter.ExcuteAction();

                      // wait for the required operation to take place
                      commandExecuter.serviceController.WaitForStatus(commandExecuter.AfterActionStatus, timeout);

                      // check for start fail cases
                      if (commandExecuter.serviceController.Status == commandExecuter.AfterActionStatus)
                      {
                          log += "Success.";

                      }
                      else
                      {
                          log += ("Operation timed out.");
                      }
                      
                      log +="\n";
                  }

            }
            catch (Exception e)
            {
                // Exceptions whose message says the service was not found on the computer are left
                // out of the log. Any other exception appends " Failed.".
                if(string.IsNullOrWhiteSpace(e.Message )|| !e.Message.Contains("was not found on computer")) 
                {
                    log += string.Format("{0}\n", " Failed.");
                }
            }

            return log ;
        }


        /// <summary>
        /// This overload creates its own controller and disposes it once the stop has run.
        /// StartService(string) works the same way.
        /// </summary>
        public static string StopService(string serviceName)
        {
            string log = string.Empty;

            using (ServiceController service = new ServiceController(serviceName))
            {

                log += StopService(service);
            }
            return log;
        }
        public static string StopService(ServiceController serviceController)
        {
            return CommandService(new StopServiceCommandExecutor(serviceController));
        }

        public static string StartService(string serviceName)
        {
            string log = string.Empty;

            using (ServiceController service = new ServiceController(serviceName))
            {

                log += StartService(service);
            }
            return log;
        }

        public static string StartService(ServiceController serviceController)
        {
            return CommandService(new StartServiceCommandExecutor(serviceController));
        }

        /// <summary>
        /// Appends to the log field inherited from the base class. It restarts "jhi_service" by
        /// name through RestartService.
        /// </summary>
        protected override void HandleOpenSessionCase()
        {
            log += string.Format("{0}\n", string.Format("{0} has zombie session. Restarting JHI Service to close the session...", FriendlyName));
            log += AdministrativeUninstaller.RestartService("jhi_service");
        }
        /// <summary>
        /// Acts only on a subkey named exactly "FILELOCALE" (CompareTo is case-sensitive). It
        /// reports an error when the subkey's default value is missing, is not a string, or does
        /// not name an existing file.
        /// </summary>
        private static string CheckFILELOCALE(RegistryKey root, string key)
        {
            string log = "";
            if (key.CompareTo("FILELOCALE") == 0)
            {
                string locale = "";
                using (RegistryKey subKey = root.OpenSubKey(key))
                {
                    if (subKey != null)
                        locale = subKey.GetValue("", "") as string;
                }

                if (string.IsNullOrEmpty(locale)
                    || !System.IO.File.Exists(locale))
                {
                    log += "Error: missing FILELOCALE value. \n";
                }

            }

            return log;
        }

        /// <summary>
        /// Recurses depth-first, writing a header for each key and then its values, then for each
        /// subkey the FILELOCALE check and the subkey's own dump. Each level catches its own
        /// exceptions, so a failing subkey adds a failure line and its siblings are still visited.
        /// A key that can't be opened yields only its header.
        /// </summary>
        public static string GetRegData(string regPath, RegistryKey store)
        {
            string log = string.Empty;
            try
            {
                
                log += string.Format("Registry Values of \"{0}\" in \"{1}\":\n", regPath, store.ToString() );

                RegistryKey queriedKey = store.OpenSubKey(regPath);

                if (queriedKey != null)
                {
                    log += GetValues(queriedKey);

                    foreach (string subKey in queriedKey.GetSubKeyNames())
                    {
                        log += CheckFILELOCALE(queriedKey, subKey);
                        log += GetRegData(subKey, queriedKey);



                    }
                }
            }
            catch (Exception e)
            {
                log += string.Format("Failed to get registry path {0}, reason:{1}\n", regPath, e.Message);
            }
            return log;
        }


        /// <summary>
        /// Opens a verify-only context for the named provider and reads its name and version. Any
        /// failed API call returns "&lt;provider&gt; Not installed", even when the context was
        /// acquired. The finally block frees the buffer and releases the context on every return
        /// path.
        /// </summary>
        public static string GetProvParamData(string provider)
        {
            IntPtr pData = IntPtr.Zero;
            IntPtr hProv = IntPtr.Zero;
            try
            {
                
                if (!PeatTestApp.Crypto.CryptAcquireContext(ref hProv,  null, provider, PeatTestApp.Crypto.PROV_RSA_AES, PeatTestApp.Crypto.CRYPT_VERIFYCONTEXT))
                    return provider + " Not installed\n";
                uint pcbData = 0;
                // First call, with a null buffer, only reports the required size in pcbData. The
                // second call fills a buffer allocated to that size.
                if (!PeatTestApp.Crypto.CryptGetProvParam(hProv, PeatTestApp.Crypto.PP_NAME, IntPtr.Zero, ref pcbData, 0))
                    return provider + " Not installed\n";

                pData = Marshal.AllocHGlobal((int)pcbData);
                if (!PeatTestApp.Crypto.CryptGetProvParam(hProv, PeatTestApp.Crypto.PP_NAME, pData, ref pcbData, 0))
                    return provider + " Not installed\n";
                var name = Marshal.PtrToStringAnsi(pData);


                // Reuses the name buffer to read the 4-byte version value.
                pcbData = 4;
                if (!PeatTestApp.Crypto.CryptGetProvParam(hProv, PeatTestApp.Crypto.PP_VERSION, pData, ref pcbData, 0))
                    return provider + " Not installed\n";
                var version = Marshal.ReadInt32(pData);

                // The bytes inside each 16-bit half are swapped, and the low half goes first. For
                // example, 0x02000100 gives low 0x0100 → 1 and high 0x0200 → 2, so the result is
                // "1.2".
                var first = (uint)(version & 0xFFFF);
                first = (((first) & 0xff) << 8) + (((first) & 0xff00) >> 8);
                var second = (uint)((version & 0xFFFF0000) >> 16);
                second = (((second) & 0xff) << 8) + (((second) & 0xff00) >> 8);
                var versionstr = first + "." + second;

                return string.Format("{0} is installed, Name:{1}, Version:{2}\n", provider, name, versionstr);
            }
            catch (Exception e)
            {
                return string.Format("Failed to check provider {0}, {1}\n", provider, e.Message);
            }
            finally
            {
                if (pData != IntPtr.Zero)
                    Marshal.FreeHGlobal(pData);
                if (hProv != IntPtr.Zero)
                    PeatTestApp.Crypto.CryptReleaseContext(hProv, uint.MinValue);

            }
        }
        /// <summary>
        /// Lists each value name with its data converted to text. The unnamed default value appears
        /// with an empty name. A null key gives an empty string.
        /// </summary>
        private static string GetValues(RegistryKey key)
        {
            string log = string.Empty;
            if (key != null)
            {
                foreach (string value in key.GetValueNames())
                {
                    log += string.Format("Value: {0}\t", value);
                    log += string.Format("Data: {0}\n", Convert.ToString(key.GetValue(value)));

                }
            }

            return log;
        }
    }
        #endregion
    }
