/*
 * Holds a volume's name and id together with a read-only health state, and supplies a static
 * helper that writes health definition XML.
 */
using System;
using System.Xml;
using Intel.RST.HSBS;
using IAStorUtil;

namespace Intel.RST.HSBS.Service
{
    // Contains member variables that reflect current volume state
    public class RSTVolume
    {   
        //Member Variables
        private string name = String.Empty;
        private uint id;
        private HSBSVolumeState volumeState = HSBSVolumeState.Undefined;

        #region Public Interface

        public string Name
        {
            get { return this.name; }
        }
        public uint ID
        {
            get { return this.id; }
        }
        public HSBSVolumeState VolumeState
        {
            get { return this.volumeState; }
        }
        #endregion

        public enum HSBSVolumeState
        {
            Healthy,
            Undefined
        };

        /// <summary>
        /// Stores the values as given; the state keeps its Undefined initial value.
        /// </summary>
        public RSTVolume(string Name,uint ID)
        {
            name = Name;
            id = ID;
        }   

        /// <summary>
        /// Appends to HealthDefinitionsNode one HealthDefinition element with Name and Title
        /// attributes and a HealthStatusChange child whose Status text is status. Doc must be the
        /// document that owns HealthDefinitionsNode, because XmlNode.AppendChild throws for a node
        /// created by another document. Each call adds a new element, and existing definitions with
        /// the same name are not replaced.
        /// </summary>
        public static void CreateHealthDefinitionElements(XmlDocument Doc, XmlElement HealthDefinitionsNode, string healthDefName, string description, string status)
        {
            //<HealthDefinition Name="DiskDetected" Title="Physical Drive State">
            XmlElement healthDefinitionNode = Doc.CreateElement("HealthDefinition");
            healthDefinitionNode.SetAttribute("Name",healthDefName);
            healthDefinitionNode.SetAttribute("Title", description);

            //<HealthStatusChange>
            //  <Status>Healthy</Status>
            //</HealthStatusChange>           
            XmlElement healthStatusChangeNode = Doc.CreateElement("HealthStatusChange");
            XmlElement statusNode = Doc.CreateElement("Status");
            statusNode.InnerText = status;
            healthStatusChangeNode.AppendChild(statusNode);
            healthDefinitionNode.AppendChild(healthStatusChangeNode);

            HealthDefinitionsNode.AppendChild(healthDefinitionNode);
            
        }
    }
}
