/*
 * Adapts BaseInternalLogger to plain-text files. The base formatting produces each line, and DoLog
 * passes it, with the output-window flag, to a TxtLogger that owns the file.
 */
using System;
using System.Collections.Specialized;

namespace TelroRel
{
    public class TxtFileLogger : BaseInternalLogger
    {
        TxtLogger _txtLogger;

        public TxtFileLogger()
        {
            Init();
        }

        public TxtFileLogger(NameValueCollection settings)
        {
            _settings = settings;

            Init();
        }

        protected override void Init()
        {
            // Set before base.Init so that the default file name ends in ".txt".
            _logFileExt = ".txt";
            
            base.Init();

            _txtLogger = new TxtLogger();
            _txtLogger.LogFilePath = LogFilePath;
            _txtLogger.LogFileMaxSize = LogFileMaxSize;
            _txtLogger.Company = CompanyName;
            _txtLogger.Product = ProductName;
        }

        protected override void DoLog(string msg, Exception ex = null)
        {
            _txtLogger.Log(msg, LogToOutputWindow, ex);
        }
    }
}
