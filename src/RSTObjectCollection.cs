/*
 * Exposes a shared cache through Instance that holds the RST system data and lists of disk ports
 * and volumes. It also turns the system data into health definition XML. RSTsystemData must be set
 * before CreateHealthDefinitionElements runs, or that method throws. For each port the method adds
 * six definitions whose name and text are formatted with the port name, then one port-independent
 * disk definition and nineteen volume definitions. Each definition gets one of three shared
 * descriptions, held in the error, warning and informational variables.
 */
using Intel.RST.HSBS.Common;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Intel.RST.HSBS.Service
{
    /// <summary>
    /// A cache of RST disks, ports and volumes
    /// </summary>
    public class RSTObjectCollection
    {
        // Thread-safe singleton: static initialization with an explicit static constructor
        private static readonly RSTObjectCollection instance = new RSTObjectCollection();

        /// <summary>
        /// Only its count is read in this class, through DiskPortCount.
        /// </summary>
        private List<RSTDiskPort> diskPortCollection = new List<RSTDiskPort>();
        private List<RSTVolume> volumeCollection = new List<RSTVolume>();
        /// <summary>
        /// Null until a caller assigns RSTsystemData; CreateHealthDefinitionElements checks it
        /// before reading Ports.
        /// </summary>
        private IAStorUtil.SystemData rstSystemData;

        /// <summary>
        /// Static constructor, keeps the type from being marked beforefieldinit
        /// </summary>
        static RSTObjectCollection()
        {
        }

        /// <summary>
        /// Constructor (no code needed here)
        /// </summary>
        public RSTObjectCollection()
        {
        }

        /// <summary>
        /// Singleton Instance
        /// </summary>
        public static RSTObjectCollection Instance
        {
            // Returns the same object on every call; the static field initializer creates it.
            get { return instance; }
        }

        /// <summary>
        /// Sets or gets the RST system data object
        /// </summary>
        public IAStorUtil.SystemData RSTsystemData
        {
            get
            {
                return this.rstSystemData;
            }
            set
            {
                // The next CreateHealthDefinitionElements call reads the Ports of whatever object
                // is set here.
                this.rstSystemData = value;
            }
        }

        /// <summary>
        /// Gets the number of disk ports in the collection
        /// </summary>
        public int DiskPortCount
        {
            get
            {
                return this.diskPortCollection.Count;
            }
        }

        /// <summary>
        /// Gets the number of volumes in the collection
        /// </summary>
        public int VolumeCount
        {
            get
            {
                return this.volumeCollection.Count;
            }
        }

        /// <summary>
        /// Appends definitions under HealthDefinitionsNode in Doc: the per-port ones first, then
        /// one disk-wide definition and the volume definitions. For example, with two ports it
        /// makes 2 × 6 + 1 + 19 = 32 calls, in that order.
        /// </summary>
        public void CreateHealthDefinitionElements(XmlDocument Doc, XmlElement HealthDefinitionsNode)
        {
            string healthDefinitionName;
            // These three descriptions are read once and shared by every definition below, chosen
            // by severity.
            string errorAlertDescription = Resource.A_10_5_5_67;
            string warningAlertDescription = Resource.A_10_5_5_68;
            string informationalAlertDescription = Resource.A_10_5_5_1;

            // A null check comes first, so nothing is appended when the system data is missing.
            if (this.rstSystemData != null)
            {
                // With an empty Ports collection this loop is skipped, and only the disk-wide and
                // volume definitions are written.
                foreach (IAStorUtil.PortTable port in this.rstSystemData.Ports)
                {
                    // Each pair of calls uses one resource format for the definition name and
                    // another for its text, both filled with port.PortName.
                    healthDefinitionName = string.Format(Resource.A_10_5_5_56, port.PortName);
                    // Of the six per-port definitions, the second uses the warning description,
                    // the fifth the informational one, and the others the error one.
                    RSTDiskPort.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, healthDefinitionName, string.Format(Resource.A_10_5_5_69, port.PortName), errorAlertDescription);

                    healthDefinitionName = string.Format(Resource.A_10_5_5_60, port.PortName);
                    RSTDiskPort.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, healthDefinitionName, string.Format(Resource.A_10_5_5_70, port.PortName), warningAlertDescription);

                    healthDefinitionName = string.Format(Resource.A_10_5_5_58, port.PortName);
                    RSTDiskPort.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, healthDefinitionName, string.Format(Resource.A_10_5_5_30, port.PortName), errorAlertDescription);

                    healthDefinitionName = string.Format(Resource.A_10_5_5_62, port.PortName);
                    RSTDiskPort.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, healthDefinitionName, string.Format(Resource.A_10_5_5_71, port.PortName), errorAlertDescription);

                    healthDefinitionName = string.Format(Resource.A_10_5_5_53, port.PortName);
                    RSTDiskPort.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, healthDefinitionName, string.Format(Resource.A_10_5_5_72, port.PortName), informationalAlertDescription);

                    healthDefinitionName = string.Format(Resource.A_10_5_5_5, port.PortName);
                    RSTDiskPort.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, healthDefinitionName, string.Format(Resource.A_10_5_5_65, port.PortName), errorAlertDescription);
                }

                // Written once after the loop; the name comes straight from resources and takes no
                // port argument, although it is built through RSTDiskPort.
                healthDefinitionName = Resource.A_10_5_5_52;
                RSTDiskPort.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, healthDefinitionName, Resource.A_10_5_5_73, errorAlertDescription);

                // The volume definitions depend on no port or volume data: each name and text
                // comes directly from resources, so exactly nineteen are written whatever the
                // system holds.
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_7, Resource.A_10_5_5_31, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_8, Resource.A_10_5_5_36, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_9, Resource.A_10_5_5_32, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_10, Resource.A_10_5_5_37, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_11, Resource.A_10_5_5_38, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_12, Resource.A_10_5_5_33, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_13, Resource.A_10_5_5_39, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_14, Resource.A_10_5_5_40, warningAlertDescription);
                // Unlike the warning-level entries around it, this one takes the error description
                // and the next one the informational description.
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_15, Resource.A_10_5_5_41, errorAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_16, Resource.A_10_5_5_42, informationalAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_17, Resource.A_10_5_5_43, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_18, Resource.A_10_5_5_34, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_19, Resource.A_10_5_5_35, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_20, Resource.A_10_5_5_44, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_21, Resource.A_10_5_5_45, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_22, Resource.A_10_5_5_46, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_23, Resource.A_10_5_5_47, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_24, Resource.A_10_5_5_48, warningAlertDescription);
                RSTVolume.CreateHealthDefinitionElements(Doc, HealthDefinitionsNode, Resource.A_10_5_5_25, Resource.A_10_5_5_49, warningAlertDescription);
            }
            else
            {
                // Thrown before anything is appended, so HealthDefinitionsNode is left unchanged
                // when the system data has not been assigned.
                throw new Exception("System Data is null");
            }
        }
    }
}
