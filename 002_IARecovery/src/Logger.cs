/*
 * Single shared log held in memory: callers append text through Logger.Instance and read the whole
 * accumulated string back with getLog.
 */
using System;

namespace IA_Recovery
{
    public sealed class Logger
    {
        private static readonly Logger instance = new Logger();
        private string _log = string.Empty;
        static object LockObj = new object();

        private Logger()
        {
        }

        public static Logger Instance
        {
            get
            {
                lock (LockObj)
                {
                    return instance;
                }    
            }
        }

        public void AddEntry(String entry)
        {
            // Entries are joined without a separator, so callers supply their own newlines.
            _log += entry;
        }
        public String getLog()
        {
            return _log;
        }
    }
}
