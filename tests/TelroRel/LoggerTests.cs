/*
 * Tests the Logger facade and the text, XML, event-log and null sinks it picks from its log type
 * or settings. xUnit builds a new instance for each test, so each test gets its own temporary
 * folder, created in the constructor and removed in Dispose. The text and XML sinks write on a
 * timer, so tests poll the file through WaitForText instead of reading it once. Tests that change
 * process-wide state, such as Orion's static logger or an environment variable, put the old values
 * back in a finally block.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using TelroRel;
using Xunit;

namespace Tests.TelroRel
{
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so no two instances share a folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "telrorel-" + Guid.NewGuid().ToString("N"));

        public LoggerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // A sink can still hold a file open in this folder and make the recursive delete fail;
            // the empty catch keeps cleanup from failing the test.
            try { Directory.Delete(_dir, true); } catch { }
        }

        /// <summary>
        /// Reads a file the logger still holds open; waits up to 5 s for the timer to write what
        /// the condition expects.
        /// </summary>
        static string WaitForText(string path, Func<string, bool> done)
        {
            string text = string.Empty;
            // Fifty tries with a 100 ms sleep each make the 5 s limit. If the condition never
            // holds, the last text read is returned, so the caller's assertions show what was
            // actually written.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    // ReadWrite sharing lets this open succeed while the logger still holds the
                    // file for writing, and Delete sharing also permits a rename during the read.
                    // A missing or locked file raises IOException, which counts as not done yet.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var sr = new StreamReader(fs))
                    {
                        text = sr.ReadToEnd();
                    }
                    if (done(text))
                    {
                        break;
                    }
                }
                catch (IOException) { }
                Thread.Sleep(100);
            }
            return text;
        }

        static Exception Thrown(string message, Exception inner = null)
        {
            // The exception is thrown and caught rather than just constructed, so it carries a
            // real stack trace like one the logger would meet in use.
            try { throw new InvalidOperationException(message, inner); }
            catch (Exception ex) { return ex; }
        }

        [Fact]
        public void BadLogTypeFailsTheConstructor()
        {
            // "PAPER" is not the name of any LogType, so parsing the setting fails.
            var settings = new NameValueCollection { { "LogType", "PAPER" } };
            Assert.ThrowsAny<ArgumentException>(() => new Logger(settings));
        }

        [Fact]
        public void TxtLoggerWritesEntriesAtLogFilePathWhenTheTimerFlushes()
        {
            // The arguments are log type, company, application, file name and folder, so the file
            // goes to the test's temporary folder.
            var logger = new Logger(LogType.TXT, "Co", "App", "app.txt", _dir);
            Assert.IsType<TxtFileLogger>(logger.InternalLogger);

            logger.Log("Loc.Info", "first");
            logger.LogWarning("Loc.Warn", "second");
            logger.LogError("Loc.Err", "third", Thrown("outer", Thrown("inner")));
            // The location is empty, and the last assertion expects it to become this test class's
            // full name plus the method name.
            logger.Log("", "auto", null, 2);

            // The test waits for the last entry logged and then assumes the three earlier ones
            // were flushed with or before it.
            string text = WaitForText(logger.LogFilePath, t => t.Contains("Message=auto"));
            Assert.Contains("Severity=INFORMATION Location=Loc.Info Message=first", text);
            Assert.Contains("Severity=WARNING Location=Loc.Warn Message=second", text);
            Assert.Contains("Severity=ERROR Location=Loc.Err Message=third", text);
            // Each exception in the chain, outer and then inner, appears as a "Message" line
            // followed by its text, separated by CRLF.
            Assert.Contains("Message\r\nouter", text);
            Assert.Contains("Message\r\ninner", text);
            Assert.Contains("Location=" + GetType().FullName + "." + nameof(TxtLoggerWritesEntriesAtLogFilePathWhenTheTimerFlushes) + " Message=auto", text);
        }

        [Fact]
        public void OrionLogsItsMessagesUnderTheirLocation()
        {
            // Orion's logger and logging flag are static, so they are saved here and restored in
            // finally, which keeps this logger out of other tests.
            global::TelroRel.Logger previous = global::MiveTro.Orion.Logger;
            bool wasLogging = global::MiveTro.Orion.IsLogging;
            var logger = new Logger(LogType.TXT, "Co", "App", "orion.txt", _dir);
            global::MiveTro.Orion.Logger = logger;
            global::MiveTro.Orion.IsLogging = true;
            try
            {
                // Orion's argument order is message first, then location, the reverse of
                // Logger.Log.
                global::MiveTro.Orion.LogString("request sent", "Orion.Where");

                string text = WaitForText(logger.LogFilePath, t => t.Contains("request sent"));
                Assert.Contains("Location=Orion.Where Message=request sent", text);
            }
            finally
            {
                global::MiveTro.Orion.Logger = previous;
                global::MiveTro.Orion.IsLogging = wasLogging;
            }
        }

        [Fact]
        public void TxtLoggerRollsOverPastLogFileMaxSize()
        {
            string path = Path.Combine(_dir, "big.txt");
            // The file starts at 2 MiB plus 10 bytes, well above the 1 MiB limit given below, so
            // the first flush has to roll it over.
            File.WriteAllText(path, new string('x', 2 * 1048576 + 10));
            var logger = new Logger(LogType.TXT, "Co", "App", "big.txt", _dir, 1);

            logger.Log("Loc", "before rollover");
            string[] rolled = null;
            for (int i = 0; i < 50 && (rolled == null || rolled.Length == 0); i++)
            {
                Thread.Sleep(100);
                // A rolled file keeps the base name with a suffix after a hyphen, so "big-*.txt"
                // matches it and not the live file.
                rolled = Directory.GetFiles(_dir, "big-*.txt");
            }

            Assert.Single(rolled);
            Assert.Contains("Message=before rollover", File.ReadAllText(rolled[0]));
            logger.Log("Loc", "after rollover");
            Assert.Contains("Message=after rollover", WaitForText(path, t => t.Contains("after")));
            // After the rollover the live file holds only new entries, far below 1048576 bytes.
            Assert.True(new FileInfo(path).Length < 1048576);
        }

        [Fact]
        public void TxtLoggerKeepsWritingWhenANewFileCannotBeOpenedOrRolledOver()
        {
            string path = Path.Combine(_dir, "a.txt");
            var txt = new TxtLogger { LogFilePath = path };
            // Setting the path to a folder fails to open, and the setter keeps the previous path,
            // which the next assertion checks.
            txt.LogFilePath = _dir; // a folder, which cannot be opened as a file
            txt.Log("still here", false);
            Assert.Equal(path, txt.LogFilePath);
            Assert.Contains("still here", WaitForText(path, t => t.Contains("still here")));

            // The rolled name, with a GUID added, is too long for the file system, so the rename fails.
            string name = new string('r', 230) + ".txt";
            path = Path.Combine(_dir, name);
            // The oversized file forces a rollover attempt, and the overlong name makes that
            // attempt fail. The assertions then show that logging continues into the same file.
            File.WriteAllText(path, new string('x', 2 * 1048576 + 10));
            var logger = new Logger(LogType.TXT, "Co", "App", name, _dir, 1);
            logger.Log("Loc", "first");
            WaitForText(path, t => t.Contains("first"));
            Thread.Sleep(1100);
            logger.Log("Loc", "after the failed rollover");
            Assert.Contains("after the failed rollover", WaitForText(path, t => t.Contains("after")));
        }

        /// <summary>Logs through the base class's path: FormatDetails, then DoLog.</summary>
        class FormattingXmlFileLogger : XmlFileLogger
        {
            public FormattingXmlFileLogger(NameValueCollection settings) : base(settings) { }

            public override void Log(string message, string location = "", Exception exception = null)
            {
                // This skips any Log override in XmlFileLogger and tests FormatDetails and DoLog
                // directly.
                DoLog(FormatDetails(Severity.INFORMATION, location, message, exception));
            }
        }

        [Fact]
        public void XmlFileLoggerWritesTheEntriesItFormats()
        {
            string path = Path.Combine(_dir, "formatted.xml");
            var logger = new FormattingXmlFileLogger(new NameValueCollection { { "LogFilePath", path } });
            // The ampersand and quotes in the message check escaping; if they were written raw,
            // LoadXml below would throw.
            logger.Log("GET /api?a=1&b=\"2\"", "Loc", new InvalidOperationException("not thrown"));

            var doc = new XmlDocument();
            doc.LoadXml(WaitForText(path, t => t.Contains("LogEntry")));
            var entry = (XmlElement)doc.DocumentElement.FirstChild;
            Assert.Equal("Loc", entry.GetAttribute("Location"));
            Assert.Equal("GET /api?a=1&b=\"2\"", entry.GetAttribute("Message"));
            // The exception text goes into the entry's content, not into an attribute.
            Assert.Contains("not thrown", entry.InnerText);
        }

        [Fact]
        public void DefaultPathAndSharedInternalLoggersFollowTheKey()
        {
            // A unique company name keeps this test's default folder under CommonApplicationData
            // apart from any other, and finally deletes it.
            string company = "TelroRelTest" + Guid.NewGuid().ToString("N");
            try
            {
                var txt = new Logger(LogType.TXT, company, "App");
                var xml = new Logger(LogType.XML, company, "App");
                // The default folder is CommonApplicationData, then the company, "Logs" and the
                // application name. The file name is the application name plus .txt or .xml, set
                // by the log type.
                string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), company, "Logs", "App");

                Assert.Equal(Path.Combine(expected, "App.txt"), txt.InternalLogger.LogFilePath);
                Assert.Equal(txt.InternalLogger.LogFilePath, txt.LogFilePath);
                Assert.IsType<XmlFileLogger>(xml.InternalLogger);
                Assert.Equal(Path.Combine(expected, "App.xml"), xml.LogFilePath);

                txt.Log("Loc", "default");
                Assert.Contains("Message=default", WaitForText(txt.LogFilePath, t => t.Contains("default")));

                // Same key (file path or event source) shares one sink; another path gets its own.
                Assert.Same(txt.InternalLogger, new Logger(LogType.TXT, company, "App").InternalLogger);
                // The lowercase "txt" is accepted, so the LogType setting is parsed without regard
                // to case.
                var settings = new NameValueCollection { { "LogType", "txt" }, { "LogFilePath", Path.Combine(_dir, "a.txt") } };
                Assert.Same(new Logger(settings).InternalLogger, new Logger(settings).InternalLogger);
                Assert.NotSame(txt.InternalLogger, new Logger(settings).InternalLogger);
            }
            finally
            {
                try { Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), company), true); } catch { }
            }
        }

        [Fact]
        public void XmlLoggerWritesLogEntriesUnderLoggerRootWithInnerExceptions()
        {
            string path = Path.Combine(_dir, "log.xml");
            var logger = new Logger(new NameValueCollection { { "LogType", "xml" }, { "LogFilePath", path } });
            Assert.IsType<XmlFileLogger>(logger.InternalLogger);

            logger.Log("Loc.Info", "first");
            logger.LogError("Loc.Err", "failed", Thrown("outer", Thrown("inner")));

            var doc = new XmlDocument();
            WaitForText(path, t =>
            {
                // While the timer is still writing, the text may not yet be well-formed XML.
                // Returning false on XmlException keeps polling until both entries have been
                // parsed.
                try { doc.LoadXml(t); return doc.DocumentElement.ChildNodes.Count == 2; }
                catch (XmlException) { return false; }
            });

            Assert.Equal("Logger", doc.DocumentElement.Name);
            var entries = doc.DocumentElement.ChildNodes.Cast<XmlElement>().ToList();
            Assert.All(entries, e => Assert.Equal("LogEntry", e.Name));
            Assert.Equal("INFORMATION", entries[0].GetAttribute("Severity"));
            Assert.Equal("Loc.Info", entries[0].GetAttribute("Location"));
            Assert.Equal("first", entries[0].GetAttribute("Message"));
            Assert.Equal("ERROR", entries[1].GetAttribute("Severity"));
            // The error's message and the outer exception's message are joined with ", ". The
            // inner exception becomes a nested InnerException element with its own Message
            // attribute.
            Assert.Equal("failed, outer", entries[1].GetAttribute("Message"));
            Assert.Equal("inner", ((XmlElement)entries[1].SelectSingleNode("InnerException")).GetAttribute("Message"));
        }

        [Fact]
        public void EventLoggerWritesThroughMonoLocalEventLog()
        {
            // Mono picks its event log store from MONO_EVENTLOG_TYPE on every EventLog call, so
            // setting it here, inside the test process, is enough.
            string previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            // With a "local:" prefix, Mono stores each entry as a file under this folder, in a
            // subfolder named after the log, here the application name.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + _dir);
            try
            {
                string company = "Co" + Guid.NewGuid().ToString("N");
                var logger = new Logger(LogType.EVENT, company, "EvApp");
                Assert.IsType<EventLogger>(logger.InternalLogger);

                logger.Log("Loc.Info", "info entry");
                logger.LogError("Loc.Err", "error entry");
                logger.LogWarning("Loc.Warn", "warning entry", new InvalidOperationException("not thrown"));

                // Event log writes happen at once, so there is no polling. The three calls give
                // exactly three .log files.
                string[] files = Directory.GetFiles(Path.Combine(_dir, "EvApp"), "*.log");
                string all = string.Join("\n", files.Select(File.ReadAllText));
                Assert.Equal(3, files.Length);
                Assert.Contains("Location=Loc.Err Message=error entry", all);
                Assert.Contains("Location=Loc.Warn Message=warning entry\r\nMessage\r\nnot thrown", all);
                Assert.Contains("Source: " + company, all);
                Assert.Contains("Location=Loc.Info Message=info entry", all);
                // EntryType 1 is EventLogEntryType.Error, so this checks that the error entry was
                // given the error type and the company as its source.
                Assert.Contains("EntryType: 1\nSource: " + company, files.Select(File.ReadAllText).Single(t => t.Contains("error entry")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous);
            }
        }

        [Fact]
        public void AppSettingsAreReadAndMissingLogTypeMeansNullLogger()
        {
            // This needs the test assembly's config file to define at least one appSettings key.
            // Both the parameterless constructor and an empty collection fall back to those
            // settings.
            Assert.NotEmpty(ConfigurationManager.AppSettings.AllKeys);
            Assert.Equal(ConfigurationManager.AppSettings.AllKeys, new Logger().Settings.AllKeys);
            Assert.Equal(ConfigurationManager.AppSettings.AllKeys, new Logger(new NameValueCollection()).Settings.AllKeys);

            // The collection is not empty but has no LogType, so the logger falls back to the NULL
            // type and not to the app settings.
            var logger = new Logger(new NameValueCollection { { "AppName", "App" } });
            Assert.Equal(LogType.NULL, logger.LogType);
            Assert.IsType<NullLogger>(logger.InternalLogger);
            Assert.False(logger.IsLogging);
            // On the null sink this call must drop the entry without throwing, even with an
            // exception attached.
            logger.LogError("Loc", "dropped", Thrown("x"));
        }
    }
}
