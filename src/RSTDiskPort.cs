/*
 * Represents one disk port by a name and a numeric ID, with a static helper that writes health
 * definition XML and a method that sorts disk events by type. The port state can only be read from
 * outside, and the constructor leaves it unset, so it reads as NotPresent, the enum's zero value.
 * Event handling returns true for the four recognised disk event types and logs and rejects any
 * other.
 */
using System;
using System.Linq;
using System.Diagnostics;

using IAStorUtil.Events;
using Intel.RST.HSBS.Common;

using System.Xml;
using System.ServiceProcess;

namespace Intel.RST.HSBS.Service
{
    public class RSTDiskPort
    {
        public enum HSBSDiskPortState
        {
            NotPresent = 0,
            Uninitialized = 1,
            Passthrough = 2,
            Healthy = 3,
            Missing = 4,
            Failed = 5
        }

        #region Properties

        public string Name { get { return name; } }
        public uint ID { get { return id; } }
        public HSBSDiskPortState PortState { get { return portState; } }
        #endregion

        #region Data

        private string name = string.Empty;
        private uint id;
        private HSBSDiskPortState portState;
        #endregion

        #region Public Methods

        public RSTDiskPort(string Name, uint ID)
        {
            name = Name;
            id = ID;
        }

        /// <summary>
        /// Appends one HealthDefinition element with Name and Title attributes to
        /// HealthDefinitionsNode, with a HealthStatusChange child that holds the status text. Doc
        /// must own HealthDefinitionsNode, since XmlNode.AppendChild rejects nodes created by a
        /// different document.
        /// </summary>
        public static void CreateHealthDefinitionElements(XmlDocument Doc, XmlElement HealthDefinitionsNode,
                                                                                string healthDefName, string description, string status)
        {
            // Create new Health Definition Element for the drive:
            XmlElement xmlHealthDefinition = Doc.CreateElement("HealthDefinition");
            xmlHealthDefinition.SetAttribute("Name", healthDefName);
            xmlHealthDefinition.SetAttribute("Title", description);
            XmlElement xmlHealthStatusChange = Doc.CreateElement("HealthStatusChange");
            XmlElement xmlStatus = Doc.CreateElement("Status");
            xmlStatus.InnerText = status;
            xmlHealthStatusChange.AppendChild(xmlStatus);
            xmlHealthDefinition.AppendChild(xmlHealthStatusChange);
            HealthDefinitionsNode.AppendChild(xmlHealthDefinition);
        }

        public bool ProcessEvent(DiskEventArgs EventInfo)
        {
            switch (EventInfo.EventType)
            {
                case DiskEventType.Arrived:     // New disk has arrived.
                case DiskEventType.Missing:     // Arrived changed to Missing or new disk on search has Missing state.
                    // Alert:  Drive has been added or removed from Intel RST Array.
                    break;
                case DiskEventType.Healthy:     // New disk is Healthy.
                case DiskEventType.Failed:      // Healthy Disk just failed.
                    // Alert:  Drive has Failed or has Recovered.
                    break;
                default:
                    // Any other event type is written to the event log as an error with event ID
                    // 100, and false tells the caller the event was not handled.
                    EventLogger.Instance.LogEventMessage(String.Format("Unexpected EventType {0}", EventInfo.EventType.ToString()), EventLogEntryType.Error, 100);
                    return false;
            }

            return true;
        }
        #endregion
    }
}
