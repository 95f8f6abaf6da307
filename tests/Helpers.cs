using System;
using System.IO;
using System.Linq;
using System.Threading;
using Intel.RST.HSBS.Service.IAStorAlertManagement;
using Microsoft.WindowsServerSolutions.NetworkHealth.AlertFramework;
using Xunit;

// The service keeps static state (the storage connection, the event logger, the object collection).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.RST.HSBS.Service.Tests
{
    static class Helpers
    {
        public const string DefinitionFile = @"C:\Program Files\Windows Server\Bin\FeatureDefinitions\Intel Rapid Storage Technology\Definition.xml";

        /// <summary>
        /// A new folder, with this process's storage and alert files pointed into it.
        /// </summary>
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rst-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("STORAGE_SYSTEM_FILE", Path.Combine(dir, "storage.xml"));
            Environment.SetEnvironmentVariable("ALERT_STORE_FILE", Path.Combine(dir, "alerts.xml"));
            return dir;
        }

        public static void WriteStorage(string dir, string body)
        {
            File.WriteAllText(Path.Combine(dir, "storage.xml"), "<StorageSystem>" + body + "</StorageSystem>");
        }

        public static string[] AlertNames()
        {
            return new LocalAlertManager().GetAllLocalAlerts().Select(a => a.HealthDefinitionName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Waits for the storage file's watcher to bring the alerts to the expected set.
        /// </summary>
        public static void AssertAlerts(params string[] expected)
        {
            string[] sorted = expected.OrderBy(n => n, StringComparer.Ordinal).ToArray();
            WaitUntil(() => AlertNames().SequenceEqual(sorted));
            Assert.Equal(sorted, AlertNames());
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Joins the listener and the alert manager as the service's worker thread does.
        /// </summary>
        public static RSTEventListener Connect(IAStorAlertManager alertManager)
        {
            RSTEventListener listener = new RSTEventListener();
            Assert.True(listener.OpenConnection());
            listener.EnumerateRSTObjects();
            alertManager.OpenConnection();
            listener.AlertManager = alertManager;
            Assert.True(listener.StartEventProcessing());
            listener.RaisePendingAlerts();
            return listener;
        }
    }
}
