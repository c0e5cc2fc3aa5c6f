/*
 * Writes log entries to the Windows event log, using the company name as the event source. Each
 * constructor settles the settings: application settings, a collection holding only AppName, or a
 * given collection. It then runs Init, which registers the source under a log named after the
 * product if the source is not yet registered. Information entries go through the base formatting
 * to DoLog. Warnings and errors are written with their matching entry types.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;

namespace TelroRel
{
    public class EventLogger : BaseInternalLogger
    {
        public EventLogger()
        {
            Init();
        }

        public EventLogger(string appName)
        {
            _settings = null;

            // Only AppName is set, so the company falls back to "Contoso" and the event source is
            // "Contoso".
            _settings = new NameValueCollection();

            _settings.Add("AppName", appName);

            Init();
        }

        public EventLogger(NameValueCollection settings)
        {
            _settings = settings;

            Init();
        }

        protected override void Init()
        {
            base.Init();

            if (!EntryLogSourceExists(CompanyName))
            {
                EntryLogCreateEventSource(CompanyName, ProductName);
            }
        }

        protected override void DoLog(string message, Exception ex = null)
        {
            // Written with the default entry type and no explicit event id.
            EntryLogWriteEntry(CompanyName, message);
        }

        public override void LogWarning(string message, string location="", Exception exception = null)
        {
            EntryLogWriteEntry(CompanyName, FormatDetails(Severity.WARNING, location, message, exception), EventLogEntryType.Warning, 0);
        }

        public override void LogError(string message, string location="", Exception exception = null)
        {
            EntryLogWriteEntry(CompanyName, FormatDetails(Severity.ERROR, location, message, exception), EventLogEntryType.Error, 0);
        }

        /// <summary>
        /// These wrappers are the only members that call EventLog directly, so a subclass can
        /// override them to redirect the writes.
        /// </summary>
        protected virtual bool EntryLogSourceExists(string source)
        {
             return EventLog.SourceExists(source);
        }

        protected virtual void EntryLogCreateEventSource(string source, string log)
        {
            EventLog.CreateEventSource(source, log);
        }

        protected virtual void EntryLogWriteEntry(string source, string message)
        {
            EventLog.WriteEntry(source, message);
        }

        protected virtual void EntryLogWriteEntry(string source, string message, EventLogEntryType entryType, int eventId)
        {
            EventLog.WriteEntry(source, message, entryType, eventId);
        }

     }
}
