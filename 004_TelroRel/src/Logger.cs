/*
 * Application-facing logger. It turns settings into a sink type and file or event details, then
 * forwards every logging call to a shared sink. Each constructor settles Settings and calls Init,
 * which parses LogType and then runs GetSettings to derive company, product, file name, path and
 * size. InternalLogger finds or creates the sink in a static cache, so Logger instances with the
 * same file path share one sink object. For event logging, instances with the same company and
 * product share one. The logging methods swallow all exceptions, so they never fail the caller.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace TelroRel
{
    public class Logger
    {
        /// <summary>
        /// Shared by every Logger whose type is NULL.
        /// </summary>
        static NullLogger _nullLogger = new NullLogger();
        /// <summary>
        /// Process-wide cache keyed by log file path, or by "Company - Product" for the event log.
        /// Entries are only added, never removed.
        /// </summary>
        static Dictionary<string, IInternalLogger> _internalLoggers = new Dictionary<string, IInternalLogger>();

        public Logger()
        {
            Init();

        }

        public Logger(NameValueCollection settings)
        {
            Settings = settings;

            Init();
        }

        public Logger(LogType type, 
                      string companyName = null, 
                      string appName = null, 
                      string logFileName = null, 
                      string logFileDirectory = null, 
                      ulong logFileMaxSize = 16)
        {
            Settings = new NameValueCollection();

            Settings.Add("LogType", type.ToString());

            Settings.Add("CompanyName", companyName);

            Settings.Add("AppName", appName);

            Settings.Add("LogFileName", logFileName);

            // A path is set only when both a directory and a file name are given; otherwise
            // GetSettings builds the default path.
            string logFilePath = string.IsNullOrEmpty(logFileDirectory) || string.IsNullOrEmpty(logFileName) ? null : Path.Combine(logFileDirectory, logFileName);

            Settings.Add("LogFilePath", logFilePath);

            // Stored as text, for example "16"; TxtLogger treats the value as megabytes.
            Settings.Add("LogFileMaxSize", logFileMaxSize.ToString());

            Init();
        }

        protected void Init()
        {
            string type = string.Empty;

            // A failure reading configuration is swallowed and leaves type empty, which selects
            // the null sink.
            try
            {
                if (Settings == null || Settings.Count==0)
                {
                    Settings = ConfigurationManager.AppSettings;
                }

                type = Settings["LogType"];
            }
            catch { }

            if (string.IsNullOrEmpty(type))
            {
                type = "NULL";
            }
            else
            {
                type = type.ToUpper();
            }

            // The name is upper-cased so that "txt" or "Event" match the members. A name that is
            // not a LogType member makes Enum.Parse throw out of the constructor.
            LogType = (LogType)Enum.Parse(typeof(LogType), type);

            GetSettings();
        }

        protected virtual void GetSettings()
        {
            if (Settings == null)
            {
                Settings = ConfigurationManager.AppSettings;
            }

            // Defaults chain: AppName falls back to CompanyName, and LogFileName falls back to the
            // product name plus the sink's extension (".txt", ".xml", else ".log").
            CompanyName = Settings["CompanyName"];
            if (string.IsNullOrEmpty(CompanyName))
            {
                CompanyName = "Contoso";
            }

            ProductName = Settings["AppName"];
            if(string.IsNullOrEmpty(ProductName))
            {
                ProductName = CompanyName;
            }

            LogFileName = Settings["LogFileName"];
            if (string.IsNullOrEmpty(LogFileName))
            {
                // For example, with Settings holding only LogType=XML, company and product are
                // "Contoso" and LogFileName is "Contoso.xml".
                LogFileName = ProductName + (LogType == LogType.XML ? ".xml" : LogType == LogType.TXT ? ".txt" : ".log");
            }

            // Check for a valid log file path. If not found, set the default
            LogFilePath = Settings["LogFilePath"];
            if (string.IsNullOrEmpty(LogFilePath))
            {
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string logPath = Path.Combine(commonAppData,CompanyName);
                logPath = Path.Combine(logPath, "Logs");
                logPath = Path.Combine(logPath, ProductName);
                LogFilePath = Path.Combine(logPath, LogFileName);
            }

            // A missing setting gives 0, the same as in BaseInternalLogger.Init.
            LogFileMaxSize = Convert.ToUInt64(Settings["LogFileMaxSize"]);
        }

        public void Log(string location, string message)
        {
            Log(location, message, null, 0);
        }
        public void Log(string location = "", string message = "", Exception exception = null, int stackFrameLevel = 0)
        {
            // Every failure is swallowed, including the throw from Count on a null location when
            // stackFrameLevel is positive, so logging never throws into the caller.
            try
            {
                //if stackFrame bigger than zero but location is not given, add location
                if (stackFrameLevel > 0 && location.Count() == 0)
                {
                    location = GetLocation(stackFrameLevel);
                }

                // The arguments are swapped here because the sink methods take the message first
                // and the location second.
                InternalLogger.Log(message, location, exception);
            }
            catch { }

        }
        public void LogWarning(string location, string message)
        {
            LogWarning(location, message, null, 0);
        }
        public void LogWarning(string location="", string message="", Exception exception = null, int stackFrameLevel=0)
        {
            try
            {
                //if stackFrame bigger than zero but location is not given, add location
                if (stackFrameLevel > 0 && location.Count() == 0)
                {
                    location = GetLocation(stackFrameLevel);
                }

                InternalLogger.LogWarning(message, location, exception);
            }
            catch { }
        }

        public void LogError(string location, string message)
        {
            LogError(location, message, null, 0);
        }
        public void LogError(string location="", string message="", Exception exception = null, int stackFrameLevel=0)
        {
            try
            {
                //if stackFrame bigger than zero but location is not given, add location
                if (stackFrameLevel > 0 && location.Count() == 0)
                {
                    location = GetLocation(stackFrameLevel);
                }

                InternalLogger.LogError(message, location, exception);
            }
            catch { }
        }

        public NameValueCollection Settings
        {
            get;
            set;
        }

        public ulong LogFileMaxSize { get; private set; }

        public string LogFileName { get; private set; }

        public string LogFilePath { get; private set; }

        public string CompanyName { get; private set; }

        public string ProductName { get; private set; }

        public LogType LogType { get; private set; }

        public bool IsLogging
        {
            get { return InternalLogger.IsLogging; }
        }

        public bool LogToOutputWindow 
        {
             get 
             {
                 return InternalLogger.LogToOutputWindow; 
             }
             set
             {
                 InternalLogger.LogToOutputWindow = value;
             }
        }

        public IInternalLogger InternalLogger
        {
            get
            {
                if (LogType == LogType.NULL)
                {
                    return _nullLogger;
                }

                // Event sinks are shared per company and product, file sinks per full path. Two
                // Loggers with the same path but other differing settings get the sink built from
                // the first one's Settings.
                string key = LogType == LogType.EVENT ? CompanyName + " - " + ProductName : LogFilePath;

                // Locked because Loggers on several threads may create the first one at once.
                lock (_internalLoggers)
                {
                    if (_internalLoggers.Keys.Contains(key))
                    {
                        return _internalLoggers[key];
                    }

                    IInternalLogger logger = null;

                    // Each sink constructor derives its path and names from the same Settings by
                    // the same defaults, so the sink matches the key it is stored under.
                    switch (LogType)
                    {
                        case LogType.EVENT:
                            logger = new EventLogger(Settings);
                            break;
                        case LogType.TXT:
                            logger = new TxtFileLogger(Settings);
                            break;
                        case LogType.XML:
                            logger = new XmlFileLogger(Settings);
                            break;
                    }

                    _internalLoggers.Add(key, logger);

                    return _internalLoggers[key];
                }
            }
        }


        /// <summary>
        /// stackLevel counts frames up from this method: 0 is GetLocation, 1 is its caller such as
        /// Log, and 2 is the code that called Log. The result is "Namespace.Type.Method", or empty
        /// if the frame cannot be read.
        /// </summary>
        protected string GetLocation(int stackLevel)
        {
            string location = "";
            try
            {

                StackFrame sf = new StackFrame(stackLevel, true);
                if (sf != null)

                {
                    StackTrace st = new StackTrace(sf);
                    if (st != null)
                    {
                        MethodBase method = sf.GetMethod();
                        if (method != null)
                        {
                            location = method.DeclaringType.FullName + "." + method.Name;
                        }
                    }
                }
            }
            catch { }
            return location;
        }

    }
}
