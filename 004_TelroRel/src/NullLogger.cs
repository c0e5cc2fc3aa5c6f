/*
 * Sink that discards every call and reports that nothing is logged. IsLogging and
 * LogToOutputWindow read false, the size reads 0 and the names read empty, and setting
 * LogToOutputWindow has no effect. Logger hands out one shared instance when the log type is NULL,
 * so callers need no null checks.
 */
using System;

namespace TelroRel
{
    public class NullLogger : IInternalLogger
    {
        public void Log(string location, string message, Exception exception = null)
        {
            // NOP
        }

        public void LogWarning(string location, string message, Exception exception = null)
        {
            // NOP
        }

        public void LogError(string location, string message, Exception exception = null)
        {
            // NOP
        }

        public bool IsLogging
        {
            get { return false; }
        }

        public bool LogToOutputWindow 
        {
            get { return false; }
            set { }
        }

        public ulong LogFileMaxSize
        {
            get { return 0; }
        }

        public string LogFileName
        {
            get { return String.Empty; }
        }

        public string LogFilePath
        {
            get { return string.Empty; }
        }

        public string CompanyName
        {
            get { return string.Empty; }
        }

        public string ProductName
        {
            get { return string.Empty; }
        }
    }
}
