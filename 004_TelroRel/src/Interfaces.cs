/*
 * Declares the sink contract that Logger calls into and that NullLogger and BaseInternalLogger
 * implement, plus a generic error delegate and an ILogger shape with settable logging delegates.
 */
using System;

namespace TelroRel
{
    public delegate void LogErrorDelegate<T1, T2, T3>(string message, string location = null, Exception exception = null);

    public interface IInternalLogger
    {
        /// <summary>
        /// Implementations name the first parameter message, and Logger passes the message text
        /// first, so the first argument is the message.
        /// </summary>
        void Log(string location, string message = "", Exception exception = null);
        void LogWarning(string location, string message = "", Exception exception = null);
        void LogError(string location, string message = "", Exception exception = null);

        bool IsLogging { get; }
        bool LogToOutputWindow { get; set; }
        ulong LogFileMaxSize { get; }
        string LogFileName { get; }
        string LogFilePath { get; }
        string CompanyName { get; }
        string ProductName { get; }
    }

    public interface ILogger
    {
        LogMessageDelegate<string, string> LogMessage { get; set; }
        LogErrorDelegate<string, string, Exception> LogError { get; set; }
    }
}
