// Stand-in for the storage driver's management library and the driver's service behind it, which
// can't be had here. The storage system is an XML file of ports, disks and volumes, named by the
// environment variable STORAGE_SYSTEM_FILE (default storage.xml in the working folder):
//   <StorageSystem>
//     <Port Id="0" Name="0" />
//     <Disk PortId="0" ArrayId="1" State="Normal" />
//     <Volume Name="Volume0" ArrayId="1" State="Normal" />
//   </StorageSystem>
// Changing the file changes the hardware; while it does not exist the driver's service is down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using IAStorUtil.Events;

namespace IAStorUtil
{
    public enum DiskState
    {
        Normal,
        Missing,
        Failed,
        Offline,
        Eeh,
        SmartEventTriggered
    }

    public enum VolumeState
    {
        Normal,
        Initializing,
        VerifyingAndFixing,
        Rebuilding,
        Verifying,
        Migrating,
        Degraded,
        Failed
    }

    public class PortTable
    {
        public uint Id { get; set; }
        public string PortName { get; set; }
    }

    public class DiskTable
    {
        public uint PortId { get; set; }
        public uint ArrayId { get; set; }
        public DiskState State { get; set; }
    }

    public class VolumeTable
    {
        public string VolumeName { get; set; }
        public uint ArrayId { get; set; }
        public VolumeState State { get; set; }
    }

    public class SystemData
    {
        public List<PortTable> Ports { get; } = new List<PortTable>();
        public List<DiskTable> Disks { get; } = new List<DiskTable>();
        public List<VolumeTable> Volumes { get; } = new List<VolumeTable>();

        internal static SystemData Parse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            SystemData data = new SystemData();
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("Port"))
            {
                data.Ports.Add(new PortTable { Id = uint.Parse(e.GetAttribute("Id")), PortName = e.GetAttribute("Name") });
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("Disk"))
            {
                data.Disks.Add(new DiskTable
                {
                    PortId = uint.Parse(e.GetAttribute("PortId")),
                    ArrayId = uint.Parse(e.GetAttribute("ArrayId")),
                    State = (DiskState)Enum.Parse(typeof(DiskState), e.GetAttribute("State"))
                });
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("Volume"))
            {
                data.Volumes.Add(new VolumeTable
                {
                    VolumeName = e.GetAttribute("Name"),
                    ArrayId = uint.Parse(e.GetAttribute("ArrayId")),
                    State = (VolumeState)Enum.Parse(typeof(VolumeState), e.GetAttribute("State"))
                });
            }
            return data;
        }
    }
}

namespace IAStorUtil.Events
{
    public enum DiskEventType
    {
        Arrived,
        Missing,
        Healthy,
        Failed,
        Removed,
        StateChanged,
        SmartEvent
    }

    public enum VolumeEventType
    {
        Created,
        NotPresent,
        Degraded,
        Failed,
        InitializationStarted,
        InitializationCompleted,
        VerifyAndFixStarted,
        VerifyAndFixCompleted,
        RebuildStarted,
        RebuildCompleted,
        VerificationStarted,
        VerificationCompleted,
        MigrationStarted,
        MigrationCompleted
    }

    public class StorageEventArgs : EventArgs
    {
        public StorageEventArgs(SystemData data)
        {
            Data = data;
        }

        public SystemData Data { get; }
    }

    public class DiskEventArgs : EventArgs
    {
        public DiskEventArgs(DiskEventType eventType, string portName, DiskTable affectedDisk)
        {
            EventType = eventType;
            PortName = portName;
            AffectedDisk = affectedDisk;
        }

        public DiskEventType EventType { get; }
        public string PortName { get; }
        public DiskTable AffectedDisk { get; }
    }

    public class VolumeEventArgs : EventArgs
    {
        public VolumeEventArgs(VolumeEventType eventType, VolumeTable volume, SystemData data)
        {
            EventType = eventType;
            Volume = volume;
            Data = data;
        }

        public VolumeEventType EventType { get; }
        public VolumeTable Volume { get; }
        public SystemData Data { get; }
    }

    /// <summary>
    /// Turns a new storage model into disk and volume events by comparing it with the one it kept.
    /// </summary>
    public class EventTranslator
    {
        // A volume operation's state, with the events for its start and its return to Normal.
        private static readonly Dictionary<VolumeState, VolumeEventType[]> operations = new Dictionary<VolumeState, VolumeEventType[]>
        {
            { VolumeState.Initializing, new[] { VolumeEventType.InitializationStarted, VolumeEventType.InitializationCompleted } },
            { VolumeState.VerifyingAndFixing, new[] { VolumeEventType.VerifyAndFixStarted, VolumeEventType.VerifyAndFixCompleted } },
            { VolumeState.Rebuilding, new[] { VolumeEventType.RebuildStarted, VolumeEventType.RebuildCompleted } },
            { VolumeState.Verifying, new[] { VolumeEventType.VerificationStarted, VolumeEventType.VerificationCompleted } },
            { VolumeState.Migrating, new[] { VolumeEventType.MigrationStarted, VolumeEventType.MigrationCompleted } }
        };

        private SystemData model;

        public event EventHandler<DiskEventArgs> DiskHandler;
        public event EventHandler<VolumeEventArgs> VolumeHandler;

        public EventTranslator(SystemData data)
        {
            model = data;
        }

        public void TranslateEvent(object sender, StorageEventArgs e)
        {
            SystemData before = model ?? new SystemData();
            SystemData now = e.Data;
            foreach (DiskTable disk in now.Disks)
            {
                DiskTable old = before.Disks.Find(d => d.PortId == disk.PortId);
                if (old == null || old.State != disk.State)
                {
                    DiskEventType type = disk.State == DiskState.Missing ? DiskEventType.Missing
                        : disk.State == DiskState.Failed ? DiskEventType.Failed
                        : disk.State == DiskState.SmartEventTriggered ? DiskEventType.SmartEvent
                        : DiskEventType.StateChanged;
                    RaiseDisk(type, now, disk);
                }
            }
            foreach (DiskTable old in before.Disks)
            {
                if (!now.Disks.Exists(d => d.PortId == old.PortId))
                {
                    RaiseDisk(DiskEventType.Removed, before, old);
                }
            }
            foreach (VolumeTable volume in now.Volumes)
            {
                VolumeTable old = before.Volumes.Find(v => v.VolumeName == volume.VolumeName);
                if (old == null)
                    RaiseVolume(VolumeEventType.Created, volume, now);
                else if (old.State == volume.State)
                    continue;
                else if (operations.ContainsKey(volume.State))
                    RaiseVolume(operations[volume.State][0], volume, now);
                else if (volume.State == VolumeState.Degraded)
                    RaiseVolume(VolumeEventType.Degraded, volume, now);
                else if (volume.State == VolumeState.Failed)
                    RaiseVolume(VolumeEventType.Failed, volume, now);
                else if (volume.State == VolumeState.Normal && operations.ContainsKey(old.State))
                    RaiseVolume(operations[old.State][1], volume, now);
            }
            foreach (VolumeTable old in before.Volumes)
            {
                if (!now.Volumes.Exists(v => v.VolumeName == old.VolumeName))
                {
                    RaiseVolume(VolumeEventType.NotPresent, old, now);
                }
            }
            model = now;
        }

        private void RaiseDisk(DiskEventType type, SystemData data, DiskTable disk)
        {
            PortTable port = data.Ports.Find(p => p.Id == disk.PortId);
            DiskHandler?.Invoke(this, new DiskEventArgs(type, port == null ? null : port.PortName, disk));
        }

        private void RaiseVolume(VolumeEventType type, VolumeTable volume, SystemData data)
        {
            VolumeHandler?.Invoke(this, new VolumeEventArgs(type, volume, data));
        }
    }
}

namespace IAStorUtil.Remoting
{
    public class StorageEventSink
    {
        public event EventHandler<StorageEventArgs> StorageDataChanged;

        internal void Raise(SystemData data)
        {
            StorageDataChanged?.Invoke(this, new StorageEventArgs(data));
        }
    }

    /// <summary>
    /// The connection to the driver's service. From the first read of DataModel until Close, the
    /// storage file is checked about once a second.
    /// </summary>
    public static class ServiceConnection
    {
        public delegate void ConnectionChangedHandler(bool connected);

        public static event ConnectionChangedHandler ConnectionChanged;

        private static readonly StorageEventSink eventSink = new StorageEventSink();
        private static readonly object sync = new object();
        private static Timer watcher;
        private static string lastContent;

        public static StorageEventSink EventSink
        {
            get { return eventSink; }
        }

        /// <summary>
        /// The storage system as the file holds it now; null while the file does not exist.
        /// </summary>
        public static SystemData DataModel
        {
            get
            {
                string content = ReadContent();
                lock (sync)
                {
                    if (watcher == null)
                    {
                        lastContent = content;
                        watcher = new Timer(Watch, null, 1000, 1000);
                    }
                }
                return content == null ? null : SystemData.Parse(content);
            }
        }

        public static void Close()
        {
            lock (sync)
            {
                if (watcher != null)
                {
                    watcher.Dispose();
                    watcher = null;
                }
            }
        }

        private static string ReadContent()
        {
            string path = Environment.GetEnvironmentVariable("STORAGE_SYSTEM_FILE") ?? "storage.xml";
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private static void Watch(object state)
        {
            SystemData data = null;
            lock (sync)
            {
                string content;
                try
                {
                    content = ReadContent();
                    if (watcher == null || content == lastContent)
                        return;
                    if (content != null)
                        data = SystemData.Parse(content);
                }
                catch (Exception)
                {
                    // Unreadable, or caught while being written: read again on the next tick.
                    return;
                }
                lastContent = content;
            }
            if (data == null)
                ConnectionChanged?.Invoke(false);
            else
                eventSink.Raise(data);
        }
    }
}
