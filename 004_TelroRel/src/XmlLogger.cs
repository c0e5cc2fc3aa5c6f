/*
 * Keeps a log as an in-memory XmlDocument with a Logger root and one LogEntry child per call. The
 * whole document is written to LogFilePath by a one-second timer and at process exit. One Log
 * overload builds the entry from severity, location and message as attributes; the other parses a
 * ready-made LogEntry string and imports it. Both append under locks on the document and the root.
 * Save also takes the document lock, since the timer runs on a thread-pool thread. An exception
 * chain becomes stack-trace text plus InnerException children.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Linq;
using System.Timers;


namespace TelroRel
{
    public class XmlLogger
    {
        string _logFilePath;
        EventLogger _eventLogger;
        protected bool _logToEvent = false;

        XmlDocument _logFile;
        XmlElement _rootNode;
        Timer _saveTimer;
        /// <summary>
        /// The root's child count at the last save; Save writes only when the root has gained
        /// children since then.
        /// </summary>
        int _numberOfLogEntries;

        public EventLogger EventLogger
        {
            get { return _eventLogger; }
            private set { _eventLogger = value; }
        }

        public bool LogToEvent
        {
            get{ return _logToEvent; }
            set
            {
                _logToEvent = value;

                if (_logToEvent && EventLogger == null)
                {
                    // As in TxtLogger, the file name without its extension becomes the
                    // EventLogger's AppName.
                    string appName = Path.GetFileNameWithoutExtension(LogFilePath);
                    EventLogger = new EventLogger(appName);
                }
            }
        
        }

        public XmlLogger()
        {
            // Reads the initial null path, so Save skips writing until LogFilePath is set.
            _logFilePath = LogFilePath;

            // The document always starts empty, so the first save replaces any existing file at
            // the path with only this process's entries.
            _logFile = new XmlDocument();
            _rootNode = _logFile.CreateElement("Logger");
            _logFile.AppendChild(_rootNode);
      
            _saveTimer = new Timer(1000);
            _saveTimer.Elapsed += new ElapsedEventHandler(OnSaveTimerElapsed);

            _numberOfLogEntries = 0;

            _saveTimer.Enabled = true;

            AppDomain.CurrentDomain.ProcessExit += OnApplicationExit;
        }

        public string LogFilePath
        {
            get
            {
                return _logFilePath;
            }
            set
            {
                // Unlike TxtLogger, no file is opened here. The directory is created and the path
                // stored, and any failure keeps the previous path.
                try
                {
                    FileInfo fi = new FileInfo(value);
                    if (!fi.Directory.Exists)
                    {
                        Directory.CreateDirectory(fi.Directory.FullName);
                    }

                    _logFilePath = value;
                }
                catch { }
            }
        }

        public string Company { get; set; }

        public string Product { get; set; }

        public void Log(Severity severity, string location, string message, bool logToOutputWindow=false, Exception ex = null)
        {
            DoLog(severity, location, message, logToOutputWindow, ex);
        }

        public void Log(string message, bool logToOutputWindow, Exception ex = null)
        {
            DoLog(message, logToOutputWindow, ex);
        }

        private void DoLog(string message, bool logToOutputWindow, Exception ex)
        {
            if (logToOutputWindow)
            {
                BaseInternalLogger.DoLogToOutputWindow(message, ex);
            }
            
            // The document lock is taken before the root lock, in the same order Save takes the
            // document lock first.
            lock (_logFile)
            {
                lock (_rootNode)
                {
                    try
                    {

                        // Parsed in a separate document with XmlResolver null so no external
                        // resources are fetched, then imported into the log document.
                        XmlDocument doc = new XmlDocument(); 
                        doc.XmlResolver = null;
                        // A message that is not well-formed XML throws here and is reported
                        // instead of logged. Plain text such as "Severity=ERROR Message=x" would
                        // fail this way.
                        doc.LoadXml(message);
                        // ImportNode with deep set to true copies the parsed element and its
                        // attributes into _logFile, because a node cannot be appended to a
                        // document other than its owner.
                        XmlElement element = (XmlElement)_logFile.ImportNode(doc.DocumentElement, true);
                       
                        if (ex != null)
                        {
                            element = AddExceptionInfo(element, ex);
                        }

                        _rootNode.AppendChild(element);
                    }
                    catch (Exception ex2)
                    {
                        string msg2 = "XmlLogger.DoLog(string) - " + ex2.Message;
                        Trace.WriteLine(ex2.ToString());
                        BaseInternalLogger.DoLogToEvent(msg2, ex2, LogToEvent, EventLogger);
                    }

                }
            }
        }

        private void DoLog(Severity severity, string location, string message, bool logToOutputWindow, Exception ex = null)
        {
            // NUL characters are removed because XML 1.0 cannot contain them. A null location or
            // message makes Replace throw before any lock is taken.
            location = location.Replace("\0", string.Empty);
            message = message.Replace("\0", string.Empty);

            if (logToOutputWindow)
            {
                DoLogToOutputWindow(severity, location, message, ex);
            }

            lock (_logFile)
            {
                lock (_rootNode)
                {
                    try
                    {
                        XmlElement element = _logFile.CreateElement("LogEntry");

                        if (ex == null)
                        {
                            element = AddElementNodes(element, severity, location, message, "");
                        }
                        else
                        {
                            // With an exception, the Message attribute becomes, for example, "save
                            // failed, Access denied", and Source takes the exception's Source.
                            element = AddElementNodes(element, severity, location, message + ", " + ex.Message, ex.Source);
                            element = AddExceptionInfo(element, ex);
                        }

                        _rootNode.AppendChild(element);
                    }
                    catch (Exception ex2)
                    {
                        string msg2 = "XmlLogger.DoLog - " + ex2.Message;
                        Trace.WriteLine(ex2.ToString());
                        BaseInternalLogger.DoLogToEvent(msg2, ex2, LogToEvent, EventLogger);
                    }

                }
            }
        }

        private void DoLogToOutputWindow(Severity severity, string location, string message, Exception ex=null)
        {
        }

        /// <summary>
        /// Adds the Time, Severity, Location, Message and Source attributes in that order. The
        /// values are stored raw and escaped by the XML writer when the document is saved. If a
        /// step fails part-way, the element is returned with the attributes added so far.
        /// </summary>
        private XmlElement AddElementNodes(XmlElement element, Severity severity, string location, string message, string value)
        {
            XmlElement xmlElement = element;

            try
            {
                XmlAttribute xmlElementAttr = _logFile.CreateAttribute("Time");
                xmlElementAttr.Value = DateTime.Now.ToString();
                xmlElement.Attributes.Append(xmlElementAttr);

                XmlAttribute xmlSeverityAttr = _logFile.CreateAttribute("Severity");
                xmlSeverityAttr.Value = severity.ToString();
                xmlElement.Attributes.Append(xmlSeverityAttr);

                XmlAttribute xmlLocationAttr = _logFile.CreateAttribute("Location");
                xmlLocationAttr.Value = location;
                xmlElement.Attributes.Append(xmlLocationAttr);

                XmlAttribute xmlMsgAttr = _logFile.CreateAttribute("Message");
                xmlMsgAttr.Value = message;
                xmlElement.Attributes.Append(xmlMsgAttr);

                XmlAttribute xmlValueRoot = _logFile.CreateAttribute("Source");
                xmlValueRoot.Value = value;
                xmlElement.Attributes.Append(xmlValueRoot);
            }
            catch (Exception ex)
            {
                string msg2 = "XmlLogger.AddElementNodes - " + ex.Message;
                Trace.WriteLine(ex.ToString());
                BaseInternalLogger.DoLogToEvent(msg2, ex, LogToEvent, EventLogger);
            }

            return xmlElement;
        }

        /// <summary>
        /// Sets the element's text to the outer stack trace, then appends one InnerException child
        /// per nested exception as siblings. An outer exception wrapping A, which wraps B, gives
        /// the text plus children A then B. The text must come first, because assigning InnerText
        /// replaces all child nodes.
        /// </summary>
        private XmlElement AddExceptionInfo(XmlElement element, Exception ex)
        {
            if (ex == null)
            {
                return element;
            }
            XmlElement xmlElement = element;
            xmlElement.InnerText = ex.StackTrace;

            if (ex.InnerException != null)
            {
                Exception innerEx = ex.InnerException;

                while (innerEx != null)
                {
                    AddExceptionDetails(xmlElement, innerEx);

                    innerEx = innerEx.InnerException;
                }
            }

            return xmlElement;
        }

        /// <summary>
        /// Each child carries Message and Source attributes and the stack trace as text. If
        /// building a child fails, the error is reported and that child is skipped.
        /// </summary>
        private void AddExceptionDetails(XmlElement parentElement, Exception ex)
        {
            try
            {
                XmlElement xmlElement = _logFile.CreateElement("InnerException");

                XmlAttribute xmlAttr = _logFile.CreateAttribute("Message");
                xmlAttr.Value = ex.Message;
                xmlElement.Attributes.Append(xmlAttr);

                xmlAttr = _logFile.CreateAttribute("Source");
                xmlAttr.Value = ex.Source;
                xmlElement.Attributes.Append(xmlAttr);

                xmlElement.InnerText = ex.StackTrace;

                parentElement.AppendChild(xmlElement);
            }
            catch (Exception ex2)
            {
                string msg2 = "XmlLogger.AddExceptionDetails - " + ex2.Message;
                Trace.WriteLine(ex2.ToString());
                BaseInternalLogger.DoLogToEvent(msg2, ex2, LogToEvent, EventLogger);
            }

        }


        private bool Save()
        {
            if (_logFile == null)
            {
                return false;
            }

            bool ok = true;

            lock (_logFile)
            {
                try
                {
                    // Entries are only ever appended, so a larger child count means unsaved
                    // entries. For example, with 3 saved and 5 present, the document is saved once
                    // and 5 is recorded.
                    if (_numberOfLogEntries < _rootNode.ChildNodes.Count && _logFilePath != null)
                    {
                        _numberOfLogEntries = _rootNode.ChildNodes.Count;

                        lock (this)
                        {
                            // Saves the whole document each time, overwriting the file.
                            _logFile.Save(_logFilePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure, the whole document's XML is sent as the event message.
                    BaseInternalLogger.DoLogToEvent(_logFile.InnerXml, ex, LogToEvent, EventLogger);
                    ok = false;
                }
            }

            return ok;
        }

        void OnApplicationExit(object sender, EventArgs e)
        {
            // Stops further ticks, then saves any entries added since the last tick.
            _saveTimer.Enabled = false;

            Save();
        }

        void OnSaveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Save();
            }
            catch (Exception ex)
            {
                string msg = "XmlLogger.OnSaveTimerElapsed - " + ex.Message;
                Trace.WriteLine(ex.ToString());
                BaseInternalLogger.DoLogToEvent(msg, ex, LogToEvent, EventLogger);
            }
        }
    }
}
