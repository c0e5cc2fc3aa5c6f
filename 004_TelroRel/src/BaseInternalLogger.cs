/*
 * Supplies the configuration and message formatting shared by the file and event-log sinks. A
 * subclass sets its settings collection and extension, then calls Init, which fills company,
 * product, file name, path and maximum size from those settings or from defaults. Log, LogWarning
 * and LogError each turn their arguments into one text line through FormatDetails and pass it to
 * the subclass's DoLog. The static helpers format exception chains and forward a sink's own
 * failures to an event logger.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace TelroRel
{
    public abstract class BaseInternalLogger : IInternalLogger
    {
        protected string _companyName = string.Empty;
        protected string _productName = string.Empty;
        protected string _logFilePath = string.Empty;
        protected string _logFileName = string.Empty;
        protected string _logFileExt = ".log";
        protected bool _logToOutputWindow = false;
        protected NameValueCollection _settings;
        /// <summary>
        /// Filled by Init from the LogFileMaxSize setting; a missing setting converts to 0.
        /// </summary>
        protected ulong _logFileMaxSize;

        /// <summary>
        /// Receives the finished line; the base methods never pass the exception, because
        /// FormatDetails has already folded it into the text.
        /// </summary>
        protected abstract void DoLog(string msg, Exception exception = null);

        public virtual void Log(string message, string location, Exception exception = null)
        {
            string msg = FormatDetails(Severity.INFORMATION, location, message, exception);
            DoLog(msg);
        }

        public virtual void LogWarning(string message, string location, Exception exception = null)
        {
            string msg = FormatDetails(Severity.WARNING, location, message, exception);
            DoLog(msg);
        }

        public virtual void LogError(string message, string location, Exception exception = null)
        {
            string msg = FormatDetails(Severity.ERROR, location, message, exception);
            DoLog(msg);
        }

        public bool IsLogging
        {
            get { return true; }
        }

        public virtual bool LogToOutputWindow 
        {
            get { return _logToOutputWindow; } 
            set { _logToOutputWindow = value; }
        }

        public string CompanyName
        {
            get { return _companyName; }
        }

        public string ProductName
        {
            get { return _productName; }
        }

        public string LogFilePath
        {
            get { return _logFilePath; }
        }

        public string LogFileName
        {
            get { return _logFileName; }
        }

        public string LogFileExt
        {
            get { return _logFileExt; }
        }

        public ulong LogFileMaxSize
        {
             get { return _logFileMaxSize; }
        }

        protected virtual void Init()
        {
            // A null collection means no settings were given, so application settings are read
            // instead.
            if (_settings == null)
            {
                _settings = ConfigurationManager.AppSettings;
            }

            _companyName = _settings["CompanyName"];
            if (string.IsNullOrEmpty(_companyName))
            {
                _companyName = "Contoso";
            }

            _productName = _settings["AppName"];
            if (string.IsNullOrEmpty(_productName))
            {
                _productName = _companyName;
            }

            _logFileName = _settings["LogFileName"];
            if (string.IsNullOrEmpty(_logFileName))
            {
                // For example, a TxtFileLogger with no settings gets company and product "Contoso"
                // and the file name "Contoso.txt".
                _logFileName = _productName + _logFileExt;
            }

            // Check for a valid log file path. If not found, set the default
            _logFilePath = _settings["LogFilePath"];
            // A configured LogFilePath is used as the full file path and LogFileName is not
            // combined with it. Otherwise the example above yields
            // <CommonApplicationData>\Contoso\Logs\Contoso\Contoso.txt.
            if (string.IsNullOrEmpty(_logFilePath))
            {
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string logPath = Path.Combine(commonAppData, _companyName);
                logPath = Path.Combine(logPath, "Logs");
                logPath = Path.Combine(logPath, _productName);
                _logFilePath = Path.Combine(logPath, _logFileName);
            }

            // A value of 0 means no size limit in TxtLogger. A non-numeric value makes Convert
            // throw out of Init, and so out of the sink's constructor.
            _logFileMaxSize = Convert.ToUInt64(_settings["LogFileMaxSize"]);
        }

        protected virtual string FormatDetails(Severity severity, string location, string msg, Exception ex = null)
        {
            // Produces a line such as "<now> Severity=ERROR Location=Svc.Run Message=failed". Null
            // or empty parts become empty, and NUL characters are stripped from the message.
            string message = string.Format("{0} Severity={1} Location={2} Message={3}",
                                         DateTime.Now.ToString(),
                                         severity.ToString(),
                                         string.IsNullOrEmpty(location) ? String.Empty : location,
                                         string.IsNullOrEmpty(msg) ? string.Empty : msg.Replace("\0", string.Empty));

            message += GetExceptionInfo(ex);

            return message;
        }

        /// <summary>
        /// Walks the InnerException chain from outer to inner and adds a Message, Source, Target
        /// site and Stack trace block for each exception. A null exception yields an empty string.
        /// </summary>
        public static string GetExceptionInfo(Exception ex)
        {
            string exceptionInfo = String.Empty;
            while (ex != null)
            {
                exceptionInfo += "\r\nMessage\r\n" + ex.Message.ToString() + "\r\n\r\n";
                exceptionInfo += "Source\r\n" + ex.Source + "\r\n\r\n";
                exceptionInfo += "Target site\r\n" + ex.TargetSite + "\r\n\r\n";
                exceptionInfo += "Stack trace\r\n" + ex.StackTrace + "\r\n\r\n";
                ex = ex.InnerException;
            }
            return exceptionInfo;
        }

        public static void DoLogToOutputWindow(string msg, Exception ex = null)
        {
            msg = msg + GetExceptionInfo(ex);
        }

        public static void DoLogToOutputWindow(Severity severity, string location, string message, Exception ex = null)
        {
            // Uses the same layout as FormatDetails. The exception text is appended here, so null
            // is passed on to the other overload.
            string msg = string.Format("{0} Severity={1} Location={2} Message={3}",
                                    DateTime.Now.ToString(),
                                    severity.ToString(),
                                    string.IsNullOrEmpty(location) ? string.Empty : location,
                                    message.Replace("\0", string.Empty));

            msg += GetExceptionInfo(ex);

            DoLogToOutputWindow(msg, null);
        }

        public static void DoLogToEvent(string msg, Exception ex = null, bool logToEvent=false, EventLogger eventLogger=null)
        {
            // Does nothing unless event forwarding is on and a logger exists, so sinks can call it
            // from any catch block.
            if (!logToEvent || eventLogger==null)
            {
                return;
            }

            // A failure while writing to the event log is swallowed, so reporting a sink's own
            // error never throws back into that sink.
            try
            {
                msg = msg + GetExceptionInfo(ex);

                eventLogger.LogError(msg, "");
            }
            catch (Exception)
            {
            }
        }
    }
}
