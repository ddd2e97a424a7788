using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace IA_Recovery
{
    class LogRetriever
    {
        private readonly String _destinationFolder;
        private String _log;
        private String _checkToolPath;

        public static String ClientServiceName
        {
            get
            {
                return "IAClientService";
            }
        }

        public static String MonitorName
        {
            get
            {
                return "IAMonitor";
            }
        }

        public static String IAMonitorExePath
        {
            get
            {
                return Path.Combine(ProgramFilesX86Str(), "Intel\\JalviNia\\Client\\IAMonitor.exe");
            }
        }

        public static String programDataDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel\\JalviNia\\Client\\Logs");
            }
        }

        public static String appDataActiveUserDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intel\\JalviNia\\Client");
            }
        }

        public static String CClientDir
        {
            get
            {
                return Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Intel", "JalviNia", "Client");
            }
        }

        public static String SmartCardProgramDataDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel\\PKIEnrolCertificate");
            }
        }

        public static String SmartCardUserAppDataDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intel\\PKIEnrolCertificate");
            }
        }

        public static String CSmartCardDir
        {
            get
            {
                return Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Intel", "PKIEnrolCertificate");
            }
        }

        public static String EngineLogsDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel\\JalviNia\\Engine\\Logs");
            }
        }

        public static String EventViewLogsDir
        {
            get
            {
                return @"C:\Windows\Sysnative\winevt\Logs\";
            }
        }

        public static String FactorManagementLogDir
        {
            get
            {
                return @"C:\Intel\Logs\JalviNia\FactorManagement";
            }
        }

        public static String CheckToolPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "JalviNia", "Engine", @"CheckTool\Authenticate_Check.exe");
            }
        }
        private List<string> engineEventPaths = new List<string>() { @"Intel-JalviNia-Engine/Engine" };
        private List<string> clientEventPaths = new List<string>() { @"client" };
        private List<string> PKIEventPaths = new List<string>() { @"Intel-IPT with PKI-Crypto/Admin", @"Intel-IPT with PKI-Crypto/Audit" };
        /// <summary>
        /// recoverLog, if given and not blank, is written as RecoveryLog.log. The staging folder
        /// sits beside the executable and is created if missing.
        /// </summary>
        public LogRetriever(String recoverLog = null)
        {
            this._log = recoverLog;
            _destinationFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Resources.AuthenticateLogsStr);
            if (!Directory.Exists(_destinationFolder))
                Directory.CreateDirectory(_destinationFolder);
        }


        /// <summary>
        /// Blocks the calling thread, polling once per second, until the task running method has
        /// finished.
        /// </summary>
        public void RunAsyncMethod(Action method, String methodName)
        {
            Task task = Task.Factory.StartNew(() => method());
            while (!task.IsCompleted)
            {
                Thread.Sleep(1000);
            }
            task.Wait();
        }
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int MsiGetProductInfo(
          string product,
          string property,
          [Out] StringBuilder valueBuf,
          ref int len);

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint MsiEnumRelatedProducts(
          string strUpgradeCode,
          int reserved,
          int iIndex,
          StringBuilder sbProductCode);

        /// <summary>
        /// Runs every collector in parallel and waits for all of them. It then writes
        /// InternalLog.log into the staging folder, so the log is part of the archive, and zips and
        /// removes the folder. Without elevation a warning is shown, and collectors that need
        /// elevation skip other users' profiles.
        /// </summary>
        public void RetrieveAllLogs()
        {
            if (!Program.IsElevated())
            {
                System.Console.BackgroundColor = ConsoleColor.Yellow;
                System.Console.ForegroundColor = ConsoleColor.Black;
                System.Console.Write(Properties.Resources.NotAllLogFilesCollected);
                System.Console.ResetColor();
                Logger.Instance.AddEntry("Run not as Elevated!\n");
            }


            System.Console.Write("Retrieving logs files...");

            Dictionary<Action, String> methods2Call = new Dictionary<Action, String> { { new Action(RetrieveClientLogs), "RetrieveClientLogs" }, { new Action(RetrieveEngineLogs), "RetrieveEngineLogs" }, { new Action(RetrievePKILogs), "RetrievePKILogs" }, { new Action(RetrieveSystemAndApplicationLogs), "RetrieveSystemAndApplicationLogs" }, { new Action(RecoveryLog), "RecoveryLog" }, {new Action(RetrieveSmartCardLogs), "RetrieveSmartCardLogs"}, { new Action(RetrieveRegistryLogs), "RetrieveRegistryLogs" } };

            var checkToolPath = CheckToolPath;
            // The check tool is run only when it exists and the process is elevated. Its path is
            // stored in a field for RetrieveCheckToolResults to use.
            if (File.Exists(checkToolPath) && Program.IsElevated())
            {
                _checkToolPath = checkToolPath;
                methods2Call.Add(new Action(RetrieveCheckToolResults), "RetriveCheckToolResult");
            }
            
            bool timeout = false;
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource())
                {
                    CancellationToken ct = cts.Token;
                    using (Task loadingDots = Task.Run(() =>
                    {
                        for (; ; )
                        {
                            if (ct.IsCancellationRequested)
                                break;

                            Console.Write(".");
                            Thread.Sleep(1000);
                        }
                    },
                ct
                ))
                    {
                        // Any collector that throws marks timeout. Parallel.ForEach then surfaces
                        // the exceptions as an AggregateException, which the outer catch reports
                        // and rethrows, so the zip step is not reached.
                        Parallel.ForEach(methods2Call, method =>
                        {
                            try
                            {
                                this.RunAsyncMethod(method.Key, method.Value);

                            }
                            catch (Exception)
                            {
                                timeout = true;
                                throw;
                            }

                        });


                        // Stops the progress-dots task and waits for it to end, so no dot is
                        // written after the next message.
                        cts.Cancel();

                        while (!loadingDots.IsCanceled && !loadingDots.IsCompleted && !loadingDots.IsFaulted)
                        {
                            Thread.Sleep(100);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Console.Write(String.Format("Failed to get all logs- {0}", e.Message));
                throw;
            }
            if (timeout)
            {
                System.Console.Write("Timeout while gathering all the logs!");

            }
            else
            {
                System.Console.Write("Success!\n");

            }

            System.Console.Write("Generating ZIP of all log files to {0}_*.zip...", _destinationFolder);
            CreateInternalLog();
            Thread.Sleep(1000);
            ZipFolderAndDelete();
            Logger.Instance.AddEntry("Success!");
        }

        /// <summary>
        /// Clears event logs, smart-card files, client files and ETW logs, and returns false on any
        /// exception. On failure the monitor and the client service are started again, so an
        /// aborted cleanup does not leave the client stopped.
        /// </summary>
        public bool ClearLogs()
        {
            try
            {
                ClearLogsFromEventView(engineEventPaths);
                ClearLogsFromEventView(clientEventPaths);
                ClearLogsFromEventView(PKIEventPaths);
                ClearSmartCardLogs();
                ClearLogsFromClient();


                // Logs folder
                String logsPath;
                EtwLogs etwLogs = new EtwLogs();
                etwLogs.ClearLogs(out logsPath);
                Logger.Instance.AddEntry(logsPath);
                Console.WriteLine(Logger.Instance.getLog());

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(Logger.Instance.getLog());
                Console.WriteLine("clearLogs ended unsuccessfully\n {0}", e.Message);
                Process.Start(IAMonitorExePath);
                AdministrativeUninstaller.StartService(ClientServiceName);
                return false;
            }

        }


        /**
         * delete all files in that directory
         */
        private void deleteFilesFromDirectory(String DirToDeleteFiles)
        {
            try
            {
                if (Directory.Exists(DirToDeleteFiles))
                {
                    Logger.Instance.AddEntry(String.Format("{0} {1} {2}", "Clearing logs from", DirToDeleteFiles, "\n"));
                    // Only top-level files are deleted. The first file that fails to delete aborts
                    // the rest of that directory, and the error is printed under a "copy" message.
                    Array.ForEach(Directory.GetFiles(DirToDeleteFiles), File.Delete);
                }
            }
            catch (Exception e1)
            {
                Console.WriteLine(String.Format("Cannot copy files: {0}", e1.Message));
            }
        }

        /// <summary>
        /// Same profile walk as CopyFilesFromUsersLocalsDirectories, but it deletes the files
        /// directly in each user's copy of the directory. Subdirectories are not touched.
        /// </summary>
        private void deleteFilesFromUsersLocalFolders(string activeUserDirToDelete)
        {
            String _activeUserName = Environment.UserName;

            DirectoryInfo _activeUserProfile;
            try
            {
                _activeUserProfile = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).Parent.Parent.Parent;
            }
            catch (Exception)
            {
                Logger.Instance.AddEntry(Properties.Resources.AppDataDirNotInDefaultLocation);
                return;
            }

            foreach (DirectoryInfo userFolder in _activeUserProfile.GetDirectories())
            {
                String userName = userFolder.Name;
                var userDirToDeleteFiles = activeUserDirToDelete.Replace(_activeUserName, userName);
                deleteFilesFromDirectory(userDirToDeleteFiles);
            }

        }

        /// <summary>
        /// The service is stopped before the monitor is killed: while the service runs it can start
        /// the monitor again. The monitor is restarted only if a running process was found, and the
        /// service is restarted last.
        /// </summary>
        private void ClearLogsFromClient()
        {
            //Stop Client service (if stopped, Iamonitor will run from it, kill it)
            Logger.Instance.AddEntry(AdministrativeUninstaller.StopService(ClientServiceName));

            //Stop Iamonitor
            Process p = AdministrativeUninstaller.KillProcess(MonitorName, IAMonitorExePath, true);
            deleteFilesFromDirectory(programDataDir);
            deleteFilesFromDirectory(CClientDir);
            deleteFilesFromUsersLocalFolders(appDataActiveUserDir);
            deleteFilesFromDirectory(FactorManagementLogDir);

            
            //Start Iamonitor
            if (p != null)
            {
                AdministrativeUninstaller.startProcess(p, MonitorName, IAMonitorExePath, true);
            }

            //Start Client service
            Logger.Instance.AddEntry(AdministrativeUninstaller.StartService(ClientServiceName));
        }


        private void ClearSmartCardLogs()
        {
    
            deleteFilesFromDirectory(SmartCardProgramDataDir);

            deleteFilesFromUsersLocalFolders(SmartCardUserAppDataDir);

            deleteFilesFromDirectory(CSmartCardDir);
        }



        /// <summary>
        /// On 64-bit Windows the monitor is installed under the 32-bit Program Files folder.
        /// </summary>
        private static String ProgramFilesX86Str()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            else
            {
                return Environment.GetEnvironmentVariable("ProgramFiles");
            }
        }


        private void ClearLogsFromEventView(List<string> eventPaths)
        {
            // An empty or null list is logged. A null list would then throw in the foreach below.
            if (eventPaths == null || eventPaths.Count == 0)

            {
                Logger.Instance.AddEntry("Failed clear eventView entries. no correct paths were supplied");
            }
            foreach (var eventPath in eventPaths)
            {
                try
                {
                    Logger.Instance.AddEntry(String.Format("Clearing Logs from EventView in branch {0} ... ", eventPath));
                    // wevtutil is started but not awaited, so "Success" here means only that the
                    // process was launched.
                    Process.Start("wevtutil.exe", "cl \"" + eventPath + "\"");
                    Logger.Instance.AddEntry(String.Format("Success \n", eventPath));


                }
                catch
                {
                    Logger.Instance.AddEntry(String.Format("Error while trying {0} to clear logs from eventView", eventPath));
                }
            }
        }

        private void RecoveryLog()
        {
            // A log that is null, empty or whitespace produces no file.
            if (_log != null && !string.IsNullOrWhiteSpace(_log))
            {
                File.WriteAllText(Path.Combine(_destinationFolder, "RecoveryLog.log"), _log);
            }
        }

        private String GetTimeZone()
        {
            var zone = TimeZone.CurrentTimeZone;
            return String.Format("LocalZone: {0}, UTC offset: {1}", zone.StandardName, zone.GetUtcOffset(DateTime.Now));
        }


        /// <summary>
        /// Header lines are tool version, collection time, time zone, installed client version and
        /// a blank line, followed by the logger contents one entry per line.
        /// </summary>
        private void CreateInternalLog()
        {
            var version = "JalviNia Support Tool Version " + Program.version;
            var toolTime = "Log files were collected in " + DateTime.Now;
            var TimeZone = GetTimeZone();
            var _IA_version = "JalviNia installed version: ";
            string UpgradeCode = "{A402B57E-13CB-4558-A69A-628DCDF7F5A7}";
            // 39 characters hold a 38-character braced product-code GUID plus the terminating
            // null. Index 0 takes the first product related to the upgrade code, and a return of 0
            // means one was found.
            StringBuilder productCode = new StringBuilder(39);
            if (MsiEnumRelatedProducts(UpgradeCode, 0, 0, productCode) == 0U)
            {
                // Buffer size in characters, passed by reference. MsiGetProductInfo writes the
                // actual length back.
                int versionLength = 255;
                StringBuilder productVersion = new StringBuilder(versionLength);
                LogRetriever.MsiGetProductInfo(productCode.ToString(), "VersionString", productVersion, ref versionLength);
                _IA_version = _IA_version + productVersion.ToString();
            }
            else
            {
                _IA_version = _IA_version + "IA Client not installed.";
            }
            var internalLoglines = new List<string>
                    {
                        version,
                        toolTime,
                        TimeZone, 
                        _IA_version,
                        ""
                    };
            internalLoglines.AddRange(Logger.Instance.getLog().Split('\n'));
            File.WriteAllLines(_destinationFolder + "//InternalLog.log", internalLoglines);
        }

        private void CopyFilesFromDirectory(String Dir, String destinationFolder = null)
        {
            try
            {
                if (Directory.Exists(Dir))
                {
                    this.CopyLogFiles(Dir, destinationFolder == null ? _destinationFolder : destinationFolder, null);
                }

            }
            catch (Exception e1)
            {
                Console.WriteLine(String.Format("Cannot copy files: {0}", e1.Message));
            }

        }

        private void CopyFilesFromDirectory(String Dir, String userName, String destinationFolder = null)
        {
            try
            {
                if (Directory.Exists(Dir))
                {
                    this.CopyLogFiles(Dir, destinationFolder == null ? _destinationFolder : destinationFolder, userName);
                }

            }
            catch (Exception e1)
            {
                Console.WriteLine(String.Format("Cannot copy files: {0}", e1.Message));
            }

        }


        /// <summary>
        /// Walks every folder beside the current user's profile directory. For each, it substitutes
        /// that folder name for the current user name in the path and copies that user's logs into
        /// the app-data subfolder, tagged with the user name.
        /// </summary>
        private void CopyFilesFromUsersLocalsDirectories(String _activeUserName, String _activeUserAppDataDir)
        {


            String destinationFolder = Path.Combine(_destinationFolder, Properties.Resources.clientLogsAppDataSubFolder);
            if (!Directory.Exists(destinationFolder))
                Directory.CreateDirectory(destinationFolder);

            DirectoryInfo _activeUserProfile;
            try
            {
                // LocalApplicationData is normally <profiles>\<user>\AppData\Local, so three
                // Parent steps reach the folder holding all profiles. If the path is shallower,
                // Parent becomes null and the catch reports a non-default location.
                _activeUserProfile = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).Parent.Parent.Parent;
            }
            catch (Exception)
            {
                Logger.Instance.AddEntry(Properties.Resources.AppDataDirNotInDefaultLocation);
                return;
            }
            var userDirs = _activeUserProfile.GetDirectories();

            foreach (DirectoryInfo userFolder in userDirs)
            {
                String userName = userFolder.Name;
                // Replace changes every occurrence of the current user name in the path, not only
                // the profile segment.
                String userDirToBeCopied = _activeUserAppDataDir.Replace(_activeUserName, userName);
                if (Directory.Exists(userDirToBeCopied))
                {
                    this.CopyLogFiles(userDirToBeCopied, destinationFolder, userName);
                }
            }
        }

        /// <summary>
        /// Renames engine trace files whose name starts with session to
        /// "&lt;newFileName&gt;_&lt;last write time&gt;.etl". Example: a file
        /// "JalviNiaSession.etl" written at 14:05:09 on 2020-01-31 becomes
        /// "JalviNia_Engine_Logs_2020-01-31-14-05-09.etl" in the same folder. The
        /// "*.etl*" pattern also matches rotated names such as ".etl.001". A single failure ends
        /// the whole pass and is logged once.
        /// </summary>
        private void removeExtantion(string destinationFolder, string session, string newFileName)
        {
            if (!Directory.Exists(destinationFolder)) { return; } 
            try
            {
                Parallel.ForEach(Directory.GetFiles(destinationFolder, "*.etl*", SearchOption.AllDirectories), logFile =>
                {
                    Logger.Instance.AddEntry(String.Format("Rename file {0} \n", logFile));
                    DateTime timeString = File.GetLastWriteTime(logFile);
                    string directoryName = Path.GetDirectoryName(logFile);
                    if ((Path.GetFileName(logFile)).StartsWith(session))
                    {
                        string destinationFile = string.Format(Path.Combine(directoryName, newFileName) + "_{0}.etl", timeString.ToString("yyyy-MM-dd-HH-mm-ss"));
                        File.Move(logFile, destinationFile);
                    }

                    
                    
                }

                );
            }
            catch (Exception)
            {
                Logger.Instance.AddEntry(String.Format("Failed to change file name in: {0} \n", destinationFolder));
            }





        }

        private void RetrieveClientLogs()
        {
            CopyFilesFromDirectory(programDataDir);
            CopyFilesFromDirectory(CClientDir);
            CopyFilesFromDirectory(FactorManagementLogDir);


            String _activeUserName = Environment.UserName;

            CopyFilesFromDirectory(appDataActiveUserDir, _activeUserName, null);

            if (Program.IsElevated()) CopyFilesFromUsersLocalsDirectories(_activeUserName, appDataActiveUserDir);

            string message = String.Empty;
            var records = RetrieveEventRecords(clientEventPaths, ref message, 7);
            // Records arrive newest-first and per path, so they are re-sorted oldest-first.
            // RecordId breaks ties between records with equal timestamps.
            records = records.OrderBy(r => r.TimeCreated).ThenBy(r => r.RecordId).ToList();
            // The formatter turns CR/LF inside the formatted line into tabs, so each event
            // occupies exactly one line of the file.
            WriteEventRecordsToFile(records, "ClientLogs", false, recordDescription => recordDescription.Replace('\r', '\t').Replace('\n', '\t'), message);
        }

        private void RetrieveEngineLogs()
        {
            String destinationFolder = Path.Combine(_destinationFolder, Properties.Resources.AuthenticateDebugLogsDir);
            if (!Directory.Exists(destinationFolder))
                Directory.CreateDirectory(destinationFolder);
            Logger.Instance.AddEntry("copy the *.etl files\n");


            CopyFilesFromDirectory(EngineLogsDir, destinationFolder);

            Logger.Instance.AddEntry("\n");

            // Runs after the copy so only the staged copies are renamed. The engine's own files
            // keep their names.
            removeExtantion(destinationFolder, "JalviNiaSession", "JalviNia_Engine_Logs");
            removeExtantion(destinationFolder, "IptWysSession", "Ipt_Wys_Logs");
            string message = String.Empty;

            var records = RetrieveEventRecords(engineEventPaths, ref message, 7);
            records = records.OrderBy(r => r.TimeCreated).ThenBy(r => r.RecordId).ToList();
            WriteEventRecordsToFile(records, "EngineLogs", false, recordDescription => recordDescription.Replace('\r', '\t').Replace('\n', '\t'), message);
        }

        private void RetrievePKILogs()
        {
            string message = String.Empty;
            var records = RetrieveEventRecords(PKIEventPaths, ref message, 7);
            WriteEventRecordsToFile(records, "PKILogs", true, null, message);
        }

        private void RetrieveSmartCardLogs()
        {
            CopyFilesFromDirectory(SmartCardProgramDataDir);
            CopyFilesFromDirectory(CSmartCardDir);

            String _activeUserName = Environment.UserName;

            CopyFilesFromDirectory(SmartCardUserAppDataDir, _activeUserName, null);

            if (Program.IsElevated()) CopyFilesFromUsersLocalsDirectories(_activeUserName, SmartCardUserAppDataDir);
        }

        /// <summary>
        /// Leftover IA_Registry*.txt files are deleted first so the combine step picks up only this
        /// run's exports. The parts are deleted again after being merged into
        /// AuthenticateRegistry.txt.
        /// </summary>
        private void RetrieveRegistryLogs()
        {
            try
            {
                FileUtils.DeleteMultipleFilesWithPattern(_destinationFolder, "IA_Registry*.txt");
                FileUtils.ExportRegistryToFile("HKLM\\SOFTWARE\\Intel\\JalviNia", Path.Combine(_destinationFolder, "IA_Registry1.txt"), true);
                FileUtils.ExportRegistryToFile("HKLM\\SOFTWARE\\Intel\\JalviNia", Path.Combine(_destinationFolder, "IA_Registry2.txt"), false);
                FileUtils.ExportRegistryToFile("HKCU\\SOFTWARE\\Intel\\JalviNia", Path.Combine(_destinationFolder, "IA_Registry3.txt"), true);
                FileUtils.ExportRegistryToFile("HKLM\\SOFTWARE\\Policies\\Intel\\Intel IPT with PKI", Path.Combine(_destinationFolder, "IA_Registry4.txt"), true);
                FileUtils.ExportRegistryToFile("HKLM\\SOFTWARE\\Policies\\Intel\\Intel IPT with PKI", Path.Combine(_destinationFolder, "IA_Registry5.txt"), false);
                FileUtils.ExportRegistryToFile("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Cryptography\\Providers\\Intel IPT Non-Exportable Key Storage Provider", Path.Combine(_destinationFolder, "IA_Registry6.txt"), true);
                FileUtils.CombineMultipleFilesIntoSingleFile(_destinationFolder, "IA_Registry*.txt", Path.Combine(_destinationFolder, "AuthenticateRegistry.txt"));
                FileUtils.DeleteMultipleFilesWithPattern(_destinationFolder, "IA_Registry*.txt");
            }
            catch (Exception e)
            {
                Logger.Instance.AddEntry("catch exception: " + e.ToString() + "\n");
            }

 

        }

        private void RetrieveCheckToolResults()
        {
            String precheckResult;
            String factorsResults;
            ProcessStartInfo checkToolProcessStartInfo = new ProcessStartInfo();
            checkToolProcessStartInfo.CreateNoWindow = true;
            checkToolProcessStartInfo.UseShellExecute = false;
            checkToolProcessStartInfo.FileName = _checkToolPath;
            checkToolProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            checkToolProcessStartInfo.RedirectStandardOutput = true;
            // The same start info is reused for the second run. Only Arguments changes between the
            // precheck and the factors check.
            checkToolProcessStartInfo.Arguments = CheckFlags.PreCheck + " " + CheckFlags.Silent;
            using(Process precheckProcess = Process.Start(checkToolProcessStartInfo))
            {
                precheckResult = precheckProcess.StandardOutput.ReadToEnd();
                precheckProcess.WaitForExit();
            }
            checkToolProcessStartInfo.Arguments = CheckFlags.Factors + " " + CheckFlags.Verbose + " " + CheckFlags.Silent;
            using (Process factorsProcess = Process.Start(checkToolProcessStartInfo))
            {
                factorsResults = factorsProcess.StandardOutput.ReadToEnd();
                factorsProcess.WaitForExit();
            }
            // The trailing empty entry adds a final blank line to CheckToolResults.log.
            var checkToolResultsLines = new List<string>
                    {
                        precheckResult,
                        factorsResults,
                        "", 
                    };
            File.WriteAllLines(_destinationFolder + "//CheckToolResults.log", checkToolResultsLines);
        }


        /// <summary>
        /// System, application and security logs are limited to the last 3 days. The client, engine
        /// and PKI logs take 7.
        /// </summary>
        private void RetrieveSystemAndApplicationLogs()
        {
            var queryPaths = new List<string> { "Application", "Security", "System" };
            string message = string.Empty;
            var records = RetrieveEventRecords(queryPaths, ref message, 3);
            WriteEventRecordsToFile(records, "SystemLogs", true, null, message);
        }


        /// <summary>
        /// Reads newest-first (ReverseDirection), so with a day limit the first record older than
        /// daysToCollect ends that log's read early. Example: with 7 days, a record created 8 days
        /// ago stops the loop. daysToCollect 0 reads every record. Records from all paths are
        /// appended into one list in path order.
        /// </summary>
        private List<EventRecord> RetrieveEventRecords(List<string> eventPaths, ref string message, int daysToCollect = 0)
        {
            List<EventRecord> eventRecords = new List<EventRecord>();
            if (eventPaths == null || eventPaths.Count == 0)

            {
                message = "No event paths were supplied.\n";
                return eventRecords;
            }
            foreach (var eventPath in eventPaths)
            {
                try
                {
                    var logReader = new EventLogReader(new EventLogQuery(eventPath, PathType.LogName) { ReverseDirection = true });
                    EventRecord currentRecord = null;

                    if (daysToCollect == 0) //No limit
                    {
                        while((currentRecord = logReader.ReadEvent()) != null)
                        {
                            eventRecords.Add(currentRecord);
                        }
                    }
                    else
                    {
                        while((currentRecord = logReader.ReadEvent()) != null)
                        {
                            // The cast throws if a record has no TimeCreated. That exception is
                            // caught below as a failure for the whole path.
                            var currentDate = (DateTime)currentRecord.TimeCreated;
                            if (currentDate.AddDays(daysToCollect).CompareTo(DateTime.Now) < 0)
                            {
                                break;
                            }
                            eventRecords.Add(currentRecord);
                        }
                    }

                }
                catch (Exception e)
                {
                    // A missing log (EventLogNotFoundException) is skipped silently. Any other
                    // failure overwrites message, so only the last failing path is reported.
                    if (e.GetType() != typeof(EventLogNotFoundException))
                    {
                        message = string.Format("\nRetrieve event records from {0} failed because of {1}\n", eventPath, e.Message);
                    }
                }
            }
            return eventRecords;
        }

        private void CopyLogFiles(String sourcefolder, String desFolder)
        {
            CopyLogFiles(sourcefolder, desFolder, null);
        }

        /// <summary>
        /// Copies every file under sourcefolder, recursively and in parallel, overwriting existing
        /// copies. The destination path is built by text replacement of the source prefix. With a
        /// userName, ".log" gains a user suffix so profiles with identically named files don't
        /// overwrite each other. Example: "Client.log" for user bob becomes "Client_bob.log". Files
        /// without ".log" keep their name. A failed copy is logged and does not stop the others.
        /// </summary>
        private void CopyLogFiles(String sourcefolder, String desFolder, string userName)
        {
            Parallel.ForEach(Directory.GetFiles(sourcefolder, "*.*", SearchOption.AllDirectories), logFile =>

            {
                Logger.Instance.AddEntry(String.Format("CopyLogFiles: {0} To: {1}\n", logFile, desFolder));
                try
                {
                    // Destination subfolders are not created here, so a file in a subdirectory of
                    // sourcefolder reaches its copy only if that subfolder already exists under
                    // desFolder. Otherwise the failure is logged.
                    var newFilePath = logFile.Replace(sourcefolder, desFolder);
                    if (userName != null)
                    {
                        newFilePath = newFilePath.Replace(".log", "_" + userName + ".log");
                    }
                    File.Copy(logFile, newFilePath, true);
                }
                catch (Exception e)
                {
                    Logger.Instance.AddEntry(String.Format("Failed copy file: {0} to {1} , with exception: {2}\n", logFile, desFolder, e.Message));
                }
                
            }

                );
        }

        private void CopyEventViewerLogFiles(string sourcefolder, string destinationFolder)
        {
            try
            {
                Parallel.ForEach(Directory.GetFiles(sourcefolder, @"JalviNiaA*.evtx", SearchOption.AllDirectories), logFile =>
                {
                    var newFilePath = logFile.Replace(sourcefolder, destinationFolder + @"\");
                    File.Copy(logFile, newFilePath, true);
                }

            );
            }
            catch (Exception)
            {
                Logger.Instance.AddEntry(String.Format("Failed copy files from {0} to {1}\n", sourcefolder, destinationFolder));
            }
        }


        /// <summary>
        /// Writes the records between EventLogStart/EventLogEnd markers into
        /// "&lt;fileName&gt;_&lt;yyyy-MM-dd-HH-mm-ss&gt;.log" in the staging folder. With
        /// seperateProviders, a source header is written each time the provider changes from the
        /// previous record. The records are not regrouped, so the same provider can get several
        /// headers.
        /// </summary>
        private void WriteEventRecordsToFile(List<EventRecord> eventRecords, String fileName, bool seperateProviders = true, Func<String, String> recordDescriptionFormatter = null, string message = null)
        {
            try
            {
                fileName = Path.Combine(_destinationFolder, string.Format(fileName + "_{0}.log", DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")));
                using (StreamWriter file = new StreamWriter(fileName, false))
                {
                    file.WriteLine(Properties.Resources.EventLogStart);
                    string currentProviderName = string.Empty;
                    foreach (EventRecord record in eventRecords)
                    {
                        try
                        {
                            if (seperateProviders && currentProviderName != record.ProviderName)
                            {
                                currentProviderName = record.ProviderName;
                                file.WriteLine("\t" + String.Format(Properties.Resources.SourceStart, currentProviderName));
                            }

                            String recordDescription = null;
                            try
                            {
                                // FormatDescription can throw for records with no message
                                // template. The line is then written with a null description
                                // rather than dropped.
                                recordDescription = record.FormatDescription();
                            }
                            catch(Exception)
                            {
                                // Some records do not have format description
                            }
                            var line = string.Format(Properties.Resources.EventlogLine, record.LogName, record.ProviderName, String.Format(Properties.Resources.OperationLogFormat, record.TimeCreated.GetValueOrDefault().ToString("yyyy/MM/dd h:mm:ss.fff tt"), recordDescription));


                            if (recordDescriptionFormatter != null)
                            {
                                line = recordDescriptionFormatter(line);
                            }

                            file.WriteLine(line);
                        }
                        catch (Exception)
                        {
                            // A record that cannot be written is skipped. Its provider and id are
                            // appended to message, which is written once after all records.
                            message += string.Format("\nFailed to add all event records ({0}-{1})\n", record.ProviderName, record.Id);
                        }

                    }
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        file.WriteLine(message);
                    }
                    file.WriteLine(Properties.Resources.EventLogEnd);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.AddEntry(String.Format("Failed to save Eventlogs with message: {0}", e.Message));
                // Rethrown after logging so the calling Retrieve* method, and from there the
                // parallel gather in RetrieveAllLogs, sees the failure.
                throw;
            }


        }

        /// <summary>
        /// Zips the staging folder next to itself, then deletes the folder. Each step gets at most
        /// two attempts, driven by isTry flipping on failure. Example: attempt 1 fails, isTry
        /// becomes false and the loop repeats after 2 s; attempt 2 fails, the error is logged,
        /// isTry flips back to true and the loop ends. A success sets isTry to true and also ends
        /// the loop.
        /// </summary>
        private void ZipFolderAndDelete()
        {
            bool isTry = true;
            // The archive goes in the parent of the staging folder, so it is not inside the
            // directory being zipped. The machine name and a per-second timestamp keep names apart
            // between runs, e.g. "<AuthenticateLogsStr>_PC01_2020-01-31-14-05-09.zip".
            var zipToPath = Path.Combine(Path.GetDirectoryName(_destinationFolder), string.Format(Properties.Resources.AuthenticateLogsStr + "_{0}_{1}.zip", Environment.MachineName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")));
            do
            {
                try
                {
                    ZipFile.CreateFromDirectory(_destinationFolder, zipToPath);
                    isTry = true;
                }
                catch (Exception e)
                {
                    if (isTry)
                    {
                        // A half-written archive from the failed attempt is removed first, because
                        // CreateFromDirectory will not overwrite an existing file.
                        if (File.Exists(zipToPath))
                            File.Delete(zipToPath);
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        Logger.Instance.AddEntry(String.Format("Failed to zip log files. {0}.\n This can happen when there are a lot of logs to process, please run the tool again with a bigger timeout flag (exp \"-Timeout 0\" for no timeout).", e.Message));
                    }
                    isTry = !isTry;
                }
            } while (!isTry);
            isTry = true;
            do
            {
                try
                {
                    // Runs only after the zip step has either succeeded or given up. If both
                    // delete attempts fail, the staging folder is left in place and only a log
                    // entry records it.
                    Directory.Delete(_destinationFolder, true);
                    isTry = true;
                }
                catch (Exception e)
                {
                    if (isTry)
                    {
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        Logger.Instance.AddEntry(String.Format("Failed to delete the temporary log folder. {0}", e.Message));
                    }
                    isTry = !isTry;
                }
            } while (!isTry);
        }
    }
}
