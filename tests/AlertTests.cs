/*
 * These tests drive the listener and the alert manager end to end against the file-backed stubs.
 * Each test gets a fresh folder from NewFolder, describes the hardware by writing storage.xml, and
 * checks the alert store as a sorted list of health definition names. Connect raises pending
 * alerts once. After that, rewriting storage.xml lets the connection's one-second watcher push the
 * change through, so later checks use AssertAlerts, which polls for up to ten seconds.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Intel.RST.HSBS.Service.IAStorAlertManagement;
using Microsoft.WindowsServerSolutions.NetworkHealth.AlertFramework;
using Xunit;
using static Intel.RST.HSBS.Service.Tests.Helpers;

namespace Intel.RST.HSBS.Service.Tests
{
    public class AlertTests
    {
        [Fact]
        public void HealthDefinitionsAreWrittenPerPortWithTheirSeverities()
        {
            string dir = NewFolder();
            WriteStorage(dir, "<Port Id='0' Name='0'/><Port Id='7' Name='7'/>");
            RSTEventListener listener = new RSTEventListener();
            IAStorAlertManager alertManager = new IAStorAlertManager();
            // CreateDynamicHealthDefinitions fails once the collection's system data is cleared,
            // so the connection is opened and the objects are enumerated before it is called.
            Assert.True(listener.OpenConnection());
            listener.EnumerateRSTObjects();
            Assert.True(alertManager.CreateDynamicHealthDefinitions());
            listener.CloseConnection();

            XmlDocument doc = new XmlDocument();
            doc.Load(DefinitionFile);
            var status = doc.GetElementsByTagName("HealthDefinition").Cast<XmlElement>()
                .ToDictionary(d => d.GetAttribute("Name"), d => d.InnerText);
            // The factor 2 in this count is the two ports written above, so adding another Port
            // element changes the expected total.
            Assert.Equal(2 * 6 + 1 + 19, status.Count);
            // These asserts pin the severity each definition is written with, both per port (7 and
            // 0) and for the definitions without a port.
            Assert.Equal("Error", status["DiskOnPort7Removed"]);
            Assert.Equal("Warning", status["DiskOnPort7Added"]);
            Assert.Equal("Informational", status["DiskOnPort7Failed"]);
            Assert.Equal("Error", status["DiskOnPort0Offline"]);
            Assert.Equal("Error", status["DiskMissing"]);
            Assert.Equal("Error", status["VolumeDegraded"]);
            Assert.Equal("Informational", status["VolumeFailed"]);
            Assert.Equal("Warning", status["VolumeRebuilding"]);

            // Without the storage system's data no file is written.
            RSTObjectCollection.Instance.RSTsystemData = null;
            Assert.False(alertManager.CreateDynamicHealthDefinitions());
        }

        [Fact]
        public void PendingAlertsReplaceTheFeaturesEarlierOnesButKeepSuppressedOnes()
        {
            string dir = NewFolder();
            // Three stored alerts: an unsuppressed and a suppressed one of IntelRSTHealthFeature,
            // and one of another feature. That last one is the VolumeFailed left in the expected
            // names below.
            File.WriteAllText(Path.Combine(dir, "alerts.xml"),
                "<Alerts><Alert Feature='IntelRSTHealthFeature' HealthDefinition='VolumeFailed' Suppressed='false'>old</Alert>" +
                "<Alert Feature='IntelRSTHealthFeature' HealthDefinition='DiskOnPort0Failed' Suppressed='true'>old</Alert>" +
                "<Alert Feature='OtherFeature' HealthDefinition='VolumeFailed' Suppressed='false'>other</Alert></Alerts>");
            WriteStorage(dir,
                "<Port Id='0' Name='0'/><Port Id='1' Name='1'/><Port Id='2' Name='2'/><Port Id='3' Name='3'/><Port Id='4' Name='4'/><Port Id='5' Name='5'/>" +
                "<Disk PortId='0' ArrayId='1' State='Failed'/><Disk PortId='1' ArrayId='1' State='Missing'/><Disk PortId='2' ArrayId='1' State='Offline'/>" +
                "<Disk PortId='3' ArrayId='1' State='Eeh'/><Disk PortId='4' ArrayId='1' State='SmartEventTriggered'/><Disk PortId='5' ArrayId='1' State='Normal'/>" +
                "<Volume Name='V1' ArrayId='1' State='Degraded'/><Volume Name='V2' ArrayId='1' State='Normal'/><Volume Name='V3' ArrayId='1' State='Initializing'/>");

            RSTEventListener listener = Connect(new IAStorAlertManager());
            listener.CloseConnection();

            // Traced from the storage above: port 0 Failed, port 2 Offline, port 3 Eeh (as
            // Unsupported) and port 4 SmartEventTriggered give per-port names. Port 1 Missing
            // gives the single DiskMissing, and port 5 Normal gives none. V1 and V3 give
            // VolumeDegraded and VolumeInitializing. The feature's own VolumeFailed is gone, since
            // no volume failed.
            Assert.Equal(new[] { "DiskMissing", "DiskOnPort0Failed", "DiskOnPort2Offline", "DiskOnPort3Unsupported", "DiskOnPort4SmartEvent",
                "VolumeDegraded", "VolumeFailed", "VolumeInitializing" }, AlertNames());
            Alert other = new LocalAlertManager().GetLocalAlert("OtherFeature", "VolumeFailed");
            Assert.Equal("other", other.Description);
            Alert suppressed = new LocalAlertManager().GetLocalAlert("IntelRSTHealthFeature", "DiskOnPort0Failed");
            Assert.True(suppressed.IsSuppressed);
            // The suppressed alert stays suppressed, yet the new raise rewrites its description.
            Assert.StartsWith("The disk on port 0 has failed.", suppressed.Description);

            // When the driver's service comes back, the alerts follow the storage system as it is then.
            WriteStorage(dir, "<Port Id='0' Name='0'/><Disk PortId='0' ArrayId='1' State='Offline'/>");
            // The same listener is reopened without EnumerateRSTObjects or a new AlertManager. The
            // Offline disk adds DiskOnPort0Offline, while the suppressed DiskOnPort0Failed is
            // kept.
            Assert.True(listener.OpenConnection());
            listener.StartEventProcessing();
            listener.RaisePendingAlerts();
            listener.CloseConnection();
            Assert.Equal(new[] { "DiskOnPort0Failed", "DiskOnPort0Offline", "VolumeFailed" }, AlertNames());
        }

        [Fact]
        public void DiskChangesRaiseTheirAlertAndClearRelatedOnesOfTheSamePort()
        {
            string dir = NewFolder();
            string ports = "<Port Id='0' Name='0'/><Port Id='1' Name='1'/><Port Id='2' Name='2'/><Port Id='3' Name='3'/><Port Id='4' Name='4'/><Port Id='5' Name='5'/>";
            WriteStorage(dir, ports + string.Concat(Enumerable.Range(0, 6).Select(p => "<Disk PortId='" + p + "' ArrayId='1' State='Normal'/>")));
            IAStorAlertManager alertManager = new IAStorAlertManager();
            RSTEventListener listener = Connect(alertManager);
            // These alerts are set directly before the change. Note the lower-case port 0 name,
            // and DiskOnPort6Offline for a port the storage file never lists.
            foreach (string name in new[] { "DiskOnPort0Offline", "diskonport0added", "DiskOnPort6Offline", "DiskOnPort1SmartEvent",
                "DiskOnPort3Removed", "DiskOnPort4Removed", "DiskOnPort5Added" })
            {
                alertManager.SetAlert(name, "earlier");
            }

            // Port 1's disk is left out, which the translator reports as Removed. Each raise
            // clears the earlier disk alerts of its port: port 0 Failed drops DiskOnPort0Offline
            // and diskonport0added, port 1 drops DiskOnPort1SmartEvent, and ports 3, 4 and 5 drop
            // their Removed and Added alerts.
            WriteStorage(dir, ports + "<Disk PortId='0' ArrayId='1' State='Failed'/><Disk PortId='2' ArrayId='1' State='Missing'/>" +
                "<Disk PortId='3' ArrayId='1' State='Offline'/><Disk PortId='4' ArrayId='1' State='Eeh'/><Disk PortId='5' ArrayId='1' State='SmartEventTriggered'/>");

            // Disk alerts of the same port are cleared whatever their case; port 6 keeps its own.
            AssertAlerts("DiskOnPort0Failed", "DiskOnPort1Removed", "DiskMissing", "DiskOnPort3Offline", "DiskOnPort4Unsupported",
                "DiskOnPort5SmartEvent", "DiskOnPort6Offline");
            listener.CloseConnection();
        }

        [Fact]
        public void VolumeChangesRaiseStartsAndProblemsAndClearOnCompletion()
        {
            string dir = NewFolder();
            string disk = "<Port Id='0' Name='0'/><Disk PortId='0' ArrayId='1' State='Normal'/>";
            WriteStorage(dir, disk + "<Volume Name='A' ArrayId='1' State='Normal'/><Volume Name='B' ArrayId='2' State='Normal'/>");
            IAStorAlertManager alertManager = new IAStorAlertManager();
            RSTEventListener listener = Connect(alertManager);
            alertManager.SetAlert("DiskOnPort0Added", "earlier");
            alertManager.SetAlert("diskonport0added", "earlier");

            // A disk of array 1 on a port that came after the connection.
            disk += "<Port Id='1' Name='1'/><Disk PortId='1' ArrayId='1' State='Normal'/>";
            // The disk appearing on port 1 raises DiskOnPort1Added. A Degraded and B Verifying
            // raise their volume alerts, and nothing clears the port 0 alerts yet.
            WriteStorage(dir, disk + "<Volume Name='A' ArrayId='1' State='Degraded'/><Volume Name='B' ArrayId='2' State='Verifying'/>");
            AssertAlerts("DiskOnPort0Added", "DiskOnPort1Added", "VolumeDegraded", "VolumeVerifying", "diskonport0added");

            // A rebuild clears the degraded volume and, matching case, the added disks of its array.
            WriteStorage(dir, disk + "<Volume Name='A' ArrayId='1' State='Rebuilding'/><Volume Name='B' ArrayId='2' State='Normal'/>");
            // B's return from Verifying to Normal completes the verification and clears
            // VolumeVerifying.
            AssertAlerts("VolumeRebuilding", "diskonport0added");

            // When A disappears from the file, the translator reports it as not present and
            // VolumeRebuilding is gone. C's arrival as Normal raises nothing.
            WriteStorage(dir, disk + "<Volume Name='B' ArrayId='2' State='Normal'/><Volume Name='C' ArrayId='3' State='Normal'/>");
            AssertAlerts("diskonport0added");
            listener.CloseConnection();
        }
    }
}
