/*
 * Drives the engine restart. It records diagnostic state in a static text log, removes and
 * reinstalls a fixed set of applets, then restarts the related services and the IAMonitor process,
 * while a background task prints progress dots. Restart reads three registry keys under both the
 * 32-bit and 64-bit views and queries two crypto providers. The provider query and the applet loop
 * each run on their own task, bounded by a 15-second wait. Everything appends to the shared static
 * log, which Program later passes to LogRetriever.
 */
#region Using Statements
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
#endregion

namespace IA_Recovery
{
    class Restarter
    {
        /// <summary>
        /// Each pair holds an applet identifier and the display name written to the log; list order
        /// sets the order of removal and reinstall.
        /// </summary>
        private static readonly List<KeyValuePair<String, String>> AppletTypes = new List<KeyValuePair<String, String>>
        {
            new KeyValuePair<string, string>("FAA5DB69EB0545F0AD48079B456986EA", "Authenticate Applet"),
            new KeyValuePair<string, string>("6B68CCE256EC4B18984ED8D39B78758F", "PTD Factor Applet"),
            new KeyValuePair<string, string>("E7E78D51C0484082A235195BDAA0473F", "Non-Exportable IPT PKI Applet"),
            new KeyValuePair<string, string>("90167A3CBA954053A034A699457949C7", "Exportable IPT PKI Applet"),
            new KeyValuePair<string, string>("A68C19E7A2D140E9A716B537F9C568AC", "Hub Applet(Probebly not found)"),
            new KeyValuePair<string, string>("4A8C2F7B24F84588A229EED808EF75A3", "Satellite 1 Applet(Probebly not found)"),
            new KeyValuePair<string, string>("4A8C2F7A24F74587A228EED808EF75A2", "Satellite 0 Applet(Probebly not found)"),
            new KeyValuePair<string, string>("535EA12BFFC84F89B9750818A53D163B", "Old IPT PKI Applet(Probebly not found)")
        };

        /// <summary>
        /// Three key paths, each listed once per registry view, so GetRegData runs six times. The
        /// base keys are opened once, when the static fields are initialized.
        /// </summary>
        private static readonly List<KeyValuePair<String, RegistryKey>> Registrys = new List<KeyValuePair<String, RegistryKey>>()
        {
            new KeyValuePair<string, RegistryKey>(@"SOFTWARE\Policies\Intel\Intel IPT with PKI", RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)),
            new KeyValuePair<string, RegistryKey>(@"SOFTWARE\Intel\JalviNia\Engine",  RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)),
            new KeyValuePair<string, RegistryKey>(@"SOFTWARE\Intel\Services", RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)),

            new KeyValuePair<string, RegistryKey>(@"SOFTWARE\Policies\Intel\Intel IPT with PKI", RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)),
            new KeyValuePair<string, RegistryKey>(@"SOFTWARE\Intel\JalviNia\Engine",  RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)),
            new KeyValuePair<string, RegistryKey>(@"SOFTWARE\Intel\Services", RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        };

        /// <summary>
        /// Static, so it keeps accumulating for the whole process; Program reads it through Log
        /// when it builds a LogRetriever.
        /// </summary>
        private static string log = String.Empty;
        public static string Log
        {
            get
            {
                return log;
            }
        }

        public static void AddToLog(string entry)
        {
            log += entry;
        }

        private const string EmbeddedResourcePath = "IA_Recovery.Embedded";
        public const string intelEnhancedProviderName = "Intel IPT CSP - Non-Exportable Keys";
        public const string intelSecureProviderName = "Intel IPT CSP - Exportable Keys";

        /// <summary>
        /// Role-based admin check; it decides between AdministrativeUninstaller and
        /// AppletUninstaller for each applet.
        /// </summary>
        private static bool IsElevated
        {
            get
            {
                return (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public void Restart()
        {
            // Subscribed on each call to Restart. The handler acts only on DllNotFoundException
            // and lets other unhandled exceptions proceed as usual.
            AppDomain.CurrentDomain.UnhandledException += DllNotFoundExceptionHandler;
            string jhiPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Intel\Intel(R) Management Engine Components\DAL\JHI.dll");

            // A missing JHI.dll is logged and sent to Logger, but the restart continues anyway.
            if (!File.Exists(jhiPath))
            {
                log += String.Format("Error: The \"Intel(R) Management Engine Components\" files are missing from their folder (tested for \"{0}\"), please verify they exist or reinstall them.\n", jhiPath);
                Logger.Instance.AddEntry(log);
            }
            log += String.Format("Restarting... {0}\n", DateTime.Now.ToString());
            Console.Write("\nRestarting...");
            using (var waitColorTaskTokenSource = new CancellationTokenSource())
            {   
                CancellationToken ct = waitColorTaskTokenSource.Token;
                // Progress task: prints a dot and sleeps one second, checking the token only at
                // the top of each loop, until Cancel runs after RestartProcess.
                Task.Run(() =>
                {
                    while (true)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            break;
                        }
                        else
                        {
                            Console.Write(".");
                            Thread.Sleep(1000);
                        }
                    }
                    
                }, ct);                

                foreach (var reg in Registrys)
                {
                    log += "Reg View: " + reg.Value.View + "\n" + AdministrativeUninstaller.GetRegData(reg.Key, reg.Value);
                }

                // Both waits use 15000 ms, so the two guarded steps can block Restart for about 30
                // seconds at most. A task that times out is not stopped and can still append to
                // log afterwards.
                const int TIMEOUT = 15000;
                var task = Task.Factory.StartNew(() =>
                {
                    log += AdministrativeUninstaller.GetProvParamData(intelEnhancedProviderName);
                    log += AdministrativeUninstaller.GetProvParamData(intelSecureProviderName);
                });
                
                // On timeout only a note is logged, and execution moves on.
                if (!task.Wait(TIMEOUT))
                {                   
                    log += "Testing the IPT with PKI timed out, probably JHI hanged!\n";
                }
                
                // Appelts Removal
                task = Task.Factory.StartNew(() =>
                {
                    foreach (var applet in AppletTypes)
                    {
                        try
                        {
                            log += String.Format("\n{0}...\n", applet.Value);
                            // The uninstaller type is chosen for each applet from the current
                            // elevation.
                            AppletUninstaller util = IsElevated ? new AdministrativeUninstaller(applet.Key, applet.Value) : new AppletUninstaller(applet.Key, applet.Value);

                            // Reinstall happens only when ClearApplet reports success; the
                            // uninstaller's own log is appended either way.
                            if (util.ClearApplet())
                            {
                                util.InstallApplet();
                            }

                            log += util.log;
                        }
                        catch (Exception except)
                        {
                            // An exception for one applet is logged by its message, and the loop
                            // continues with the next applet.
                            log += String.Format("{0}\n", except.Message);
                        }
                        Console.Write(".");
                    }
                });

                if (!task.Wait(TIMEOUT))
                {
                    log += "Clearing the applets from DAL timed out, probably JHI hanged!\n";
                }

                log += "\n";
                // Runs even when either guarded step timed out.
                RestartProcess();

                waitColorTaskTokenSource.Cancel();
                Thread.Sleep(100);
                Console.WriteLine("Completed!");
            }            
            
        }

        /// <summary>
        /// Environment.Exit ends the process at once, so on this path Main never returns its own
        /// exit code.
        /// </summary>
        private static void DllNotFoundExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var ex = args.ExceptionObject;
            
            if (ex is DllNotFoundException)
            {
                log += String.Format("{0}\n", "Caught DLL not found exception (likely from the JhiSharp finalize). Exception contents:\n\n" + ex);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Restarts four services by name in a fixed order and sends each result to Logger, then
        /// restarts IAMonitor from its Program Files (x86) path.
        /// </summary>
        private static void RestartProcess()
        {
            Logger.Instance.AddEntry(AdministrativeUninstaller.RestartService(@"ibtsiva"));
            Logger.Instance.AddEntry(AdministrativeUninstaller.RestartService(@"jhi_service"));
            Logger.Instance.AddEntry(AdministrativeUninstaller.RestartService(@"JalviNiaEngine"));
            Logger.Instance.AddEntry(AdministrativeUninstaller.RestartService(@"IAClientService"));
            AdministrativeUninstaller.RestartProcess("IAMonitor", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Intel\\JalviNia\\Client\\IAMonitor.exe"), true);
        }
    }
}
