using System;
using System.IO;
using System.Threading;

namespace CppInterface
{
    /// <summary>
    /// The product's log. One log file serves the whole process: Start opens it for every Logging
    /// object, so a plug-in's Logging writes into the log its host started. Log before Start or
    /// after Stop writes nothing.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// How many earlier logs Start keeps under the rolled name.
        /// </summary>
        const int KeptLogs = 5;

        static readonly string[] SeverityNames = { "DEBUG", "LOW", "INFO", "NOTIFICATION", "WARNING", "FAILURE", "FATAL", "CRITICAL" };

        static readonly object fileLock = new object();

        static StreamWriter writer;

        /// <summary>
        /// Opens logFile for appending. A log left by an earlier run moves to rolledLogFile with $num
        /// replaced by 1, and older ones move up to 2, 3 and so on.
        /// </summary>
        public void Start(string logFile, string rolledLogFile)
        {
            lock (fileLock)
            {
                writer?.Dispose();
                if (File.Exists(logFile))
                {
                    for (int num = KeptLogs; num > 0; num--)
                    {
                        string older = rolledLogFile.Replace("$num", num.ToString());
                        string newer = num == 1 ? logFile : rolledLogFile.Replace("$num", (num - 1).ToString());
                        if (File.Exists(newer))
                        {
                            File.Delete(older);
                            File.Move(newer, older);
                        }
                    }
                }
                writer = new StreamWriter(logFile, true) { AutoFlush = true };
            }
        }

        public void Stop()
        {
            lock (fileLock)
            {
                writer?.Dispose();
                writer = null;
            }
        }

        public void Log(string component, Severity severity, string text)
        {
            lock (fileLock)
            {
                writer?.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}", DateTime.Now,
                    Thread.CurrentThread.ManagedThreadId, SeverityNames[(int)severity], component, text);
            }
        }
    }
}
