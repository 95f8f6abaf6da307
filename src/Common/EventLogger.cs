using System;
using System.Diagnostics;

namespace Intel.RST.HSBS.Common
{
    /// <summary>
    /// Writes the service's entries to the system event log under the current source. Entries less
    /// severe than CurrentLoggingLevel are dropped.
    /// </summary>
    public sealed class EventLogger
    {
        public enum EventSource
        {
            MonitoringService
        }

        private static readonly EventLogger instance = new EventLogger();
        private string source = EventSource.MonitoringService.ToString();
        private EventLogEntryType currentLoggingLevel = EventLogEntryType.Information;

        public static EventLogger Instance
        {
            get { return instance; }
        }

        public EventLogEntryType CurrentLoggingLevel
        {
            get { return currentLoggingLevel; }
            set { currentLoggingLevel = value; }
        }

        /// <summary>
        /// Chooses the source that entries are written under, registering it in the Application
        /// log where it isn't yet.
        /// </summary>
        public void SetCurrentEventSource(EventSource eventSource)
        {
            source = eventSource.ToString();
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, "Application");
            }
        }

        public void LogEventMessage(string message, EventLogEntryType type, int eventId)
        {
            // Error (1), Warning (2) and Information (4) grow less severe as their value grows.
            if (type <= currentLoggingLevel)
            {
                EventLog.WriteEntry(source, message, type, eventId);
            }
        }

        public void LogInformationMessage(string message)
        {
            LogEventMessage(message, EventLogEntryType.Information, 0);
        }

        public void LogException(Exception exception, int eventId)
        {
            LogEventMessage(exception.ToString(), EventLogEntryType.Error, eventId);
        }
    }
}
