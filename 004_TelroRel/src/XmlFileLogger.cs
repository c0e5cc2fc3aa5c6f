/*
 * Adapts BaseInternalLogger to an XML log held by an XmlLogger. The Log, LogWarning and LogError
 * overrides pass severity, location and message straight to XmlLogger, which builds the entry as
 * XML nodes. Any call that still reaches DoLog carries a string from the overridden FormatDetails.
 * That string is a LogEntry element with escaped attributes, which XmlLogger parses back into a
 * node.
 */
using System;
using System.Collections.Specialized;
using System.Security;

namespace TelroRel
{
    public class XmlFileLogger : BaseInternalLogger
    {
        XmlLogger _xmlLogger;

        public XmlFileLogger()
        {
            Init();
        }

        public XmlFileLogger(NameValueCollection settings)
        {
            _settings = settings;

            Init();
        }

        protected override void Init()
        {
            // Set before base.Init so that the default file name ends in ".xml".
            _logFileExt = ".xml";

            base.Init();

            _xmlLogger = new XmlLogger();
            _xmlLogger.Company = CompanyName;
            _xmlLogger.Product = ProductName;
            // The XmlLogger path setter only creates the directory; the file itself is written by
            // XmlLogger's save timer.
            _xmlLogger.LogFilePath = LogFilePath;
        }

        protected override string FormatDetails(Severity severity, string location, string msg, Exception ex = null)
        {
            // SecurityElement.Escape turns characters such as < and " into entities. A message
            // like a<b therefore yields Message="a&lt;b", and the string still parses as XML.
            string message = string.Format("<LogEntry Time=\"{0}\" Severity=\"{1}\" Location=\"{2}\" Message=\"{3}\"",
                                          DateTime.Now.ToString(),
                                          severity.ToString(),
                                          string.IsNullOrEmpty(location) ? String.Empty : SecurityElement.Escape(location),
                                          string.IsNullOrEmpty(msg) ? string.Empty : SecurityElement.Escape(msg.Replace("\0", string.Empty)));
            // The exception information, if any, becomes the element's text.
            message = message + ">" + SecurityElement.Escape(GetExceptionInfo(ex));
            message = message + "</LogEntry>";

            return message;
        }


        protected override void DoLog(string msg, Exception ex = null)
        {
            _xmlLogger.Log(msg, LogToOutputWindow, ex);
        }


        public override void Log(string message, string location = "", Exception exception = null)
        {
            _xmlLogger.Log(Severity.INFORMATION, location, message, LogToOutputWindow, exception);
        }

        public override void LogWarning(string message, string location = "", Exception exception = null)
        {
            _xmlLogger.Log(Severity.WARNING, location, message, LogToOutputWindow, exception);
        }

        public override void LogError(string message, string location = "", Exception exception = null)
        {
            _xmlLogger.Log(Severity.ERROR, location, message, LogToOutputWindow, exception);
        }

    }
}
