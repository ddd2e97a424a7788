using IA_Recovery.Properties;
using Microsoft.Win32;
using System;
using System.IO;

namespace IA_Recovery
{
    /// <summary>
    /// The engine's ETW trace level, which the engine reads from its registry key. Its trace sessions write
    /// JalviNiaSession*.etl and IptWysSession*.etl into LogRetriever.EngineLogsDir; the verbose level adds the
    /// debug events.
    /// </summary>
    class EtwLogs
    {
        private const string EngineKeyPath = @"SOFTWARE\Intel\JalviNia\Engine";
        private const string LogLevelValue = "LogLevel";
        // ETW levels: 4 (informational) is the engine's normal level, 5 is verbose.
        private const int NormalLogLevel = 4;
        private const int DebugLogLevel = 5;

        public void StartDebug()
        {
            SetLogLevel(DebugLogLevel);
            Console.WriteLine(Resources.WarningToChangeBackVerbosityLevel);
        }

        public void StopDebug()
        {
            SetLogLevel(NormalLogLevel);
        }

        /// <summary>
        /// Deletes the trace files in the engine's logs folder and gives back that folder for the log. A file that a
        /// running session holds open stays.
        /// </summary>
        public void ClearLogs(out string logsPath)
        {
            logsPath = LogRetriever.EngineLogsDir;
            if (!Directory.Exists(logsPath))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(logsPath, "*.etl*"))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                }
            }
        }

        private static void SetLogLevel(int level)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(EngineKeyPath))
            {
                key.SetValue(LogLevelValue, level, RegistryValueKind.DWord);
            }
        }
    }
}
