/*
 * Each test runs its writes inside LogTo. LogTo points Mono's event log at a fresh local folder
 * through MONO_EVENTLOG_TYPE, reads the Application log back as "EntryType: message" strings, and
 * unsets the variable even if a write throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IAStorUtil.Events;
using Intel.RST.HSBS.Common;
using Xunit;

namespace Intel.RST.HSBS.Service.Tests
{
    public class EventLogTests
    {
        private static string[] LogTo(Action write)
        {
            string dir = Path.Combine(Path.GetTempPath(), "rst-log-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                write();
                return new EventLog("Application").Entries.Cast<EventLogEntry>().Select(e => e.EntryType + ": " + e.Message).ToArray();
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }

        [Fact]
        public void EntriesBelowTheLevelAreDropped()
        {
            string[] entries = LogTo(() =>
            {
                EventLogger.Instance.SetCurrentEventSource(EventLogger.EventSource.MonitoringService);
                // At Warning, only types with a value of at most 2 are written. The Information
                // message (4) is dropped, while the Warning (2) and the exception's Error (1) are
                // kept, giving two entries.
                EventLogger.Instance.CurrentLoggingLevel = EventLogEntryType.Warning;
                EventLogger.Instance.LogInformationMessage("started");
                EventLogger.Instance.LogEventMessage("disk slow", EventLogEntryType.Warning, 7);
                EventLogger.Instance.LogException(new InvalidOperationException("boom"), 8);
            });
            Assert.Equal(2, entries.Length);
            Assert.Contains("Warning: disk slow", entries);
            Assert.Contains(entries, e => e.StartsWith("Error: System.InvalidOperationException: boom"));
        }

        [Fact]
        public void AnUnexpectedDiskEventIsRefusedAndLogged()
        {
            RSTDiskPort port = new RSTDiskPort("0", 0);
            bool removed = true;
            string[] entries = LogTo(() =>
            {
                // EventLogger is one shared instance, so each test sets the level itself. At
                // Warning, the accepted Arrived event leaves no entry, and only the refused
                // Removed event is logged.
                EventLogger.Instance.CurrentLoggingLevel = EventLogEntryType.Warning;
                Assert.True(port.ProcessEvent(new DiskEventArgs(DiskEventType.Arrived, "0", null)));
                removed = port.ProcessEvent(new DiskEventArgs(DiskEventType.Removed, "0", null));
            });
            Assert.False(removed);
            Assert.Equal(new[] { "Error: Unexpected EventType Removed" }, entries);
        }
    }
}
