/*
 * Appends text lines to a log file through one StreamWriter. A one-second timer flushes new
 * entries and rolls the file over when it grows past the size limit. Setting LogFilePath opens the
 * writer, so the path must be set before logging. DoLog, the timer handlers and the path setter
 * share _syncRoot because the timer fires on a thread-pool thread. The logger's own errors are
 * traced and, when LogToEvent is on, reported through an EventLogger instead of being thrown. The
 * writer is closed at process exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;

namespace TelroRel
{
    public class TxtLogger
    {
        StreamWriter _logFile;
        string _logFilePath = string.Empty;
        EventLogger _eventLogger;
        /// <summary>
        /// Guards _logFile, the entry counters and the rollover across callers and the timer
        /// thread.
        /// </summary>
        object _syncRoot = new object();
        private Timer _saveTimer;
        /// <summary>
        /// _currentEntryCount counts the lines written, and _lastEntryCount holds its value at the
        /// last flush, so Save flushes only when the two differ.
        /// </summary>
        private int _currentEntryCount;
        private int _lastEntryCount;
        private ulong _logFileMaxSize = 16; // Megabytes
        protected bool _logToEvent = false;

        public EventLogger EventLogger
        {
            get { return _eventLogger; }
            private set { _eventLogger = value; }
        }

        public bool LogToEvent
        {
            get { return _logToEvent; }
            set
            {
                _logToEvent = value;

                if (_logToEvent && EventLogger == null)
                {
                    // The event settings come from the file name alone. For "...\Contoso.txt" the
                    // EventLogger gets AppName "Contoso" and, with no other settings, the company
                    // "Contoso".
                    string appName = Path.GetFileNameWithoutExtension(LogFilePath);
                    EventLogger = new EventLogger(appName);
                }
            }
        }

        public TxtLogger()
        {

            // Reads the initial empty path, so no file is opened until LogFilePath is set.
            _logFilePath = LogFilePath;

            _saveTimer = new Timer(1000);
            _saveTimer.Elapsed += new ElapsedEventHandler(OnSaveTimerElapsed);
            
            _currentEntryCount = 0;
            _lastEntryCount = 0;

            _saveTimer.Enabled = true;

            // Closes the writer at process exit; the handler stays registered for the life of the
            // process.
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
                // Setting the same path again leaves the open writer untouched.
                if (value == _logFilePath)
                {
                    return;
                }

                lock(_syncRoot)
                {
                    try
                    {
                        // Creates the directory, opens the new file in append mode, then closes
                        // the previous writer. An exception leaves the earlier path and writer in
                        // place.
                        FileInfo fi = new FileInfo(value);
                        if (!fi.Directory.Exists)
                        {
                            Directory.CreateDirectory(fi.Directory.FullName);
                        }

                        StreamWriter logFile = new StreamWriter(value, true);

                        _logFilePath = value;

                        if (_logFile != null)
                        {
                            try 
                            { 
                                _logFile.Flush();
                                _logFile.Close(); 
                            }
                            catch { }
                        }

                         _logFile = logFile;
                    }
                    catch{}
                }
            }
        }

        public ulong LogFileMaxSize
        {
            get { return _logFileMaxSize; }
            set { _logFileMaxSize = value; }
        }

        public string Company { get; set; }

        public string Product { get; set; }

        public void Log(string msg, bool logToOutputWindow, Exception ex = null)
        {
            DoLog(msg, logToOutputWindow, ex);
        }

    
        private void DoLog(string msg, bool logToOutputWindow, Exception ex = null)
        {
            try
            {
                if (logToOutputWindow)
                {
                    BaseInternalLogger.DoLogToOutputWindow(msg, ex);
                }

                lock (_syncRoot)
                {
                    // Opened lazily when the path setter or a rollover could not open it.
                    if (_logFile == null)
                    {
                        // An empty or invalid path makes this throw. The outer catch then reports
                        // the error and the line is lost.
                        _logFile = new StreamWriter(LogFilePath, true);
                    }

                    try
                    {
                        // The exception text is appended, so one call can take up several lines in
                        // the file.
                        msg = msg + BaseInternalLogger.GetExceptionInfo(ex);
                        _logFile.WriteLine(msg);
                        // Counted only after a successful write, which lets Save see that there is
                        // something to flush.
                        _currentEntryCount++;
                    }
                    catch (Exception ex2)
                    {
                        string msg2 = "TxtLogger.DoLog - " + ex2.Message;
                        Trace.WriteLine(ex2.ToString());
                        BaseInternalLogger.DoLogToEvent(msg2, ex2, LogToEvent, EventLogger);
                    }
                }
            }
            catch (Exception ex3)
            {
                string msg3 = "TxtLogger.DoLog - " + ex3.Message;
                Trace.WriteLine(ex3.ToString());
                BaseInternalLogger.DoLogToEvent(msg3, ex3, LogToEvent, EventLogger);
            }
        }

        private bool Save()
        {
            // Returns early until a writer has been opened.
            if (_logFile == null)
            {
                return false;
            }

            bool ok = true;

            lock (_syncRoot)
            {
                try
                {
                    // For example, after 5 writes with a flush at 3, the counts 3 < 5 trigger one
                    // flush and record 5.
                    if (_lastEntryCount < _currentEntryCount && LogFilePath != null)
                    {
                        _lastEntryCount = _currentEntryCount;

                        _logFile.Flush();
                    }
                }
                catch (Exception ex)
                {
                    BaseInternalLogger.DoLogToEvent("TxtLogger.Save", ex, LogToEvent, EventLogger);
                    ok = false;
                }
            }

            return ok;
        }

        private void CheckLogSize()
        {
            // A limit of 0, which a missing LogFileMaxSize setting produces, turns rollover off.
            if (0 == _logFileMaxSize)
            {
                return;
            }

            lock (_syncRoot)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(LogFilePath);
                    if (!fileInfo.Exists)
                    {
                        return;
                    }

                    // Counts whole megabytes, rounded down. With a limit of 16, a 16.9 MB file
                    // gives 16 and is kept, while a 17.2 MB file gives 17 and is rolled over.
                    long logSize = fileInfo.Length / 1048576;
                    if ((long)_logFileMaxSize < logSize)
                    {
                        if (_logFile != null)
                        {
                            // Close the current log
                            try
                            {
                                _logFile.Close();
                                _logFile = null;
                                string ext = Path.GetExtension(LogFilePath);
                                string filename = Path.GetFileNameWithoutExtension(LogFilePath);
                                string filepath = Path.GetDirectoryName(LogFilePath);
                                // The full file is renamed with "-" and a new GUID before the
                                // extension, so Contoso.txt becomes Contoso-<guid>.txt. A fresh
                                // file is then opened at the original path.
                                File.Move(LogFilePath, Path.Combine(filepath, filename + "-" + Guid.NewGuid().ToString() + ext));

                                // Create a new log
                                _logFile = new StreamWriter(LogFilePath, true);
                            }
                            catch (Exception ex2)
                            {
                                // A failure here can leave _logFile null; the next DoLog then
                                // reopens the path.
                                BaseInternalLogger.DoLogToEvent("TxtLogger.CheckLogSize", ex2, LogToEvent, EventLogger);
                            }
                        }
                    }
                }
                catch (Exception ex2)
                {
                    BaseInternalLogger.DoLogToEvent("TxtLogger.CheckLogSize", ex2, LogToEvent, EventLogger);
                }
            }
        }

        void OnApplicationExit(object sender, EventArgs e)
        {
            try
            {
                if (_logFile != null)
                {
                    _logFile.Close();
                }
            }
            catch { }
        }
        
        /// <summary>
        /// The flush runs before the size check, so the measured length includes buffered lines.
        /// </summary>
        void OnSaveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Save();
                CheckLogSize();
            }
            catch (Exception ex)
            {
                string msg = "TxtLogger.OnSaveTimerElapsed - " + ex.Message;
                Trace.WriteLine(ex.ToString());
                BaseInternalLogger.DoLogToEvent(msg, ex, LogToEvent, EventLogger);
            }

        }
    }
}
