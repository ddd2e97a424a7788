/*
 * Command-line entry point for a recovery tool. It prints a banner with the product version, runs
 * three SafeCode checks, then acts on one case-insensitive flag: collect logs, restart the engine,
 * start or stop debug tracing, clear logs, or print help. No arguments behaves like /CollectLogs,
 * and more than one argument is rejected. Each action gives a bool that Main turns into the exit
 * code, 0 for success and 1 for failure. Log collection and clearing build a LogRetriever from the
 * text that Restarter has accumulated.
 */
using IA_Recovery.Properties;
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Security.Principal;
using System.Diagnostics;
using Intel.Security;
using System.Collections.Generic;

namespace IA_Recovery
{
    static class Program
    {
        /// <summary>
        /// Compared with each installed service's ServiceName using case-sensitive == in
        /// IsEngineInstalled.
        /// </summary>
        private const string AUTHENTICATE_SERVICE_NAME = "JalviNiaEngine";
        private const string LOGS_ARG = "/CollectLogs";
        private const string RESTART_ARG = "/Restart";
        private const string START_DEBUG_LOGS_ARG = "/StartDebug";
        private const string STOP_DEBUG_LOGS_ARG = "/StopDebug";
        private const string CLEAR_LOGS_ARG = "/ClearLogs";
        private const string HELP_ARG = "/?";
        /// <summary>
        /// Exceptions from log retrieval are swallowed and show up only as exit code 1.
        /// </summary>
        static int Main(string[] args)
        {
            Console.WriteLine(string.Format(Resources.EntranceMessage, (version)));
           
            bool actionResult = true;

            // Errors found by the check are reported through onError, which writes them to the
            // console.
            SafeCode.TestSafeCode(new List<string> (), onError, false, false);

            // Each helper check is skipped when its file is absent, so a missing helper tool does
            // not stop the run.
            if (File.Exists(LogRetriever.IAMonitorExePath))
            {
                // IAMonitor.exe
                SafeCode.TestAnyProcess(LogRetriever.IAMonitorExePath, onError, false, false);
            }

            if (File.Exists(LogRetriever.CheckToolPath))
            {
                SafeCode.TestDotNetHelperProcess(LogRetriever.CheckToolPath, onError, false, false);
            }

            switch (args.Length)
            {
                // With no arguments the tool does exactly what /CollectLogs does.
                case 0:
                    try
                    {
                        var logRetreiver = new LogRetriever(Restarter.Log);
                        logRetreiver.RetrieveAllLogs();
                    }
                    catch (Exception)
                    {
                        actionResult = false;
                    }
                    break;
                case 1:
                    if (args[0].Equals(LOGS_ARG, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            var logRetreiver = new LogRetriever(Restarter.Log);
                            logRetreiver.RetrieveAllLogs();
                        }
                        catch (Exception)
                        {
                            actionResult = false;
                        }
                    }
                    else if (args[0].Equals(RESTART_ARG, StringComparison.OrdinalIgnoreCase))
                    {
                        actionResult = ProvokeRestartFlag();
                    }
                    else if (args[0].Equals(START_DEBUG_LOGS_ARG, StringComparison.OrdinalIgnoreCase))
                    {
                        // /ClearLogs returns nothing, so a failed or non-elevated clear still
                        // exits with 0.
                        actionResult = ProvokeStartDebugFlag();
                    }
                    else if (args[0].Equals(STOP_DEBUG_LOGS_ARG, StringComparison.OrdinalIgnoreCase))
                    {
                        actionResult = ProvokeStopDebugFlag();
                    }
					else if (args[0].Equals(CLEAR_LOGS_ARG, StringComparison.OrdinalIgnoreCase))
                    {
                        ProvokeClearlogsFlag();
                    }
                    else if (args[0].Equals(HELP_ARG, StringComparison.OrdinalIgnoreCase))
                    {
                        // Help alone leaves actionResult true, so /? exits with 0.
                        Console.WriteLine(Resources.HelpMessage);
                    }
                    else
                    {
                        Console.WriteLine(Resources.InvalidSyntaxMessage);
                        Console.WriteLine(Resources.HelpMessage);
                        actionResult = false;
                    }
                    break;
                // Two or more arguments, for example "/Restart /ClearLogs", are rejected as a
                // whole rather than run in sequence.
                default:
                    actionResult = ErrorMessage();
                    break;
            }

            if (!actionResult)
            {
                return 1;
            }
            return 0;
        }

        static private bool ErrorMessage()
        {
            Console.WriteLine(Resources.InvalidSyntaxOneFlag);
            Console.WriteLine(Resources.HelpMessage);
            return false;
        }

        /// <summary>
        /// Tests whether the owner SID of the current token is the built-in Administrators group.
        /// Restarter answers the same question with a role check instead.
        /// </summary>
        static internal bool IsElevated()
        {
            return WindowsIdentity.GetCurrent().Owner.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid);
        }

        /// <summary>
        /// Walks every installed service and stops at the first exact name match; returns false
        /// when none matches.
        /// </summary>
        static private bool IsEngineInstalled()
        {
            bool serviceFound = false;

            foreach (ServiceController windowsService in ServiceController.GetServices())
            {
                if (windowsService.ServiceName == AUTHENTICATE_SERVICE_NAME)
                {
                    serviceFound = true;
                    break;
                }
            }

            return serviceFound;
        }

        static private bool ProvokeRestartFlag()
        {
            // Both conditions must hold. The else branch evaluates them again to print the first
            // one that fails, so a missing elevation is reported before a missing engine.
            if (IsElevated() && IsEngineInstalled())
            {
                try
                {
                    Restarter restarter = new Restarter();
                    restarter.Restart();
                }
                catch (Exception)
                {
                    // Any exception from Restart becomes exit code 1 with no message printed.
                    return false;
                }
            }
            else
            {
                if (!IsElevated()) { Console.WriteLine(Resources.NoElavatedForRestart); return false; }
                if (!IsEngineInstalled()) { Console.WriteLine(Resources.EngineNotInstalledMessage); return false; }
            }
            return true;
        }

        /// <summary>
        /// Requires elevation and prints a message otherwise. Exceptions from EtwLogs are swallowed
        /// and seen only as the false result.
        /// </summary>
        static private bool ProvokeStartDebugFlag()
        {
            if (IsElevated())
            {
                try
                {
                    EtwLogs etw = new EtwLogs();
                    etw.StartDebug();
                    Console.WriteLine("Logging started");
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                Console.WriteLine(Resources.NoElavatedForDebugLogs);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same shape as ProvokeStartDebugFlag, calling StopDebug instead.
        /// </summary>
        static private bool ProvokeStopDebugFlag()
        {
            if (IsElevated())
            {
                try
                {
                    EtwLogs etw = new EtwLogs();
                    etw.StopDebug();
                    Console.WriteLine("Logging stopped");
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                Console.WriteLine(Resources.NoElavatedForDebugLogs);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ProductVersion from the file version resource of the running assembly, read from disk on
        /// each access.
        /// </summary>
        static public string version
        {
            get
            {
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            }
        }
        
        /// <summary>
        /// Unlike the other actions it returns void and reports problems only as console text.
        /// </summary>
        static public void ProvokeClearlogsFlag()
        {
            if (IsElevated())
            {
                try
                {
                    Console.WriteLine("Starting clearing logs...");
                    LogRetriever logRetreiver = new LogRetriever(Restarter.Log);
                    logRetreiver.ClearLogs();
                }
                catch
                {
                    Console.WriteLine("general error while trying to clear logs");
                }
            } else
            {
                Console.WriteLine("Cannot clear logs because the tool is not in elevated mode");
            }

        }         

		/// <summary>
		/// Message is used as the composite format string, and caption fills its {0} placeholder if
		/// there is one.
		/// </summary>
		static public Action<string, string> onError = (message, caption) =>
			{
				Console.WriteLine(message, caption);
			};
    }
}
