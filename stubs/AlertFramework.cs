// Stand-in for the server's health alert framework, which can't be had here. The alerts are kept
// in an XML file named by the environment variable ALERT_STORE_FILE (default alerts.xml in the
// working folder), so they outlive the service and a user can read them:
//   <Alerts>
//     <Alert Feature="..." HealthDefinition="..." Suppressed="false">description</Alert>
//   </Alerts>
// A user may set Suppressed="true" by hand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.WindowsServerSolutions.Common
{
    public static class WindowsServerSolutionsEnvironment
    {
        public static void Initialize()
        {
        }
    }
}

namespace Microsoft.WindowsServerSolutions.NetworkHealth.AlertFramework
{
    public class Alert
    {
        public string FeatureName { get; set; }
        public string HealthDefinitionName { get; set; }
        public string Description { get; set; }
        public bool IsSuppressed { get; set; }
    }

    public class LocalAlertManager
    {
        // Alerts are raised from the service's worker thread and from the storage event thread.
        private static readonly object storeLock = new object();

#pragma warning disable 67 // The alert store is a file: its connection never closes or times out.
        public event EventHandler<EventArgs> ConnectionClosed;
        public event EventHandler<EventArgs> ConnectionTimeout;
#pragma warning restore 67

        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        public void EvaluateAlerts()
        {
        }

        public Alert GetLocalAlert(string featureName, string healthDefinitionName)
        {
            lock (storeLock)
            {
                return Load().Find(a => a.FeatureName == featureName && a.HealthDefinitionName == healthDefinitionName);
            }
        }

        /// <summary>
        /// A snapshot: clearing alerts while enumerating it is safe.
        /// </summary>
        public IEnumerable<Alert> GetAllLocalAlerts()
        {
            lock (storeLock)
            {
                return Load();
            }
        }

        /// <summary>
        /// Adds the alert, or updates the description of the one already raised, keeping its
        /// suppressed flag.
        /// </summary>
        public void RaiseLocalAlert(string featureName, string healthDefinitionName, string description)
        {
            lock (storeLock)
            {
                List<Alert> alerts = Load();
                Alert alert = alerts.Find(a => a.FeatureName == featureName && a.HealthDefinitionName == healthDefinitionName);
                if (alert == null)
                {
                    alert = new Alert { FeatureName = featureName, HealthDefinitionName = healthDefinitionName };
                    alerts.Add(alert);
                }
                alert.Description = description;
                Save(alerts);
            }
        }

        public void ClearLocalAlert(string featureName, string healthDefinitionName)
        {
            lock (storeLock)
            {
                List<Alert> alerts = Load();
                alerts.RemoveAll(a => a.FeatureName == featureName && a.HealthDefinitionName == healthDefinitionName);
                Save(alerts);
            }
        }

        private static string StorePath
        {
            get { return Environment.GetEnvironmentVariable("ALERT_STORE_FILE") ?? "alerts.xml"; }
        }

        private static List<Alert> Load()
        {
            List<Alert> alerts = new List<Alert>();
            if (File.Exists(StorePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(StorePath);
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("Alert"))
                {
                    bool suppressed;
                    bool.TryParse(e.GetAttribute("Suppressed"), out suppressed);
                    alerts.Add(new Alert
                    {
                        FeatureName = e.GetAttribute("Feature"),
                        HealthDefinitionName = e.GetAttribute("HealthDefinition"),
                        Description = e.InnerText,
                        IsSuppressed = suppressed
                    });
                }
            }
            return alerts;
        }

        private static void Save(List<Alert> alerts)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Alerts");
            doc.AppendChild(root);
            foreach (Alert alert in alerts)
            {
                XmlElement e = doc.CreateElement("Alert");
                e.SetAttribute("Feature", alert.FeatureName);
                e.SetAttribute("HealthDefinition", alert.HealthDefinitionName);
                e.SetAttribute("Suppressed", alert.IsSuppressed ? "true" : "false");
                e.InnerText = alert.Description;
                root.AppendChild(e);
            }
            doc.Save(StorePath);
        }
    }
}
