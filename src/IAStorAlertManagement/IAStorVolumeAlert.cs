/*
 * Describes an alert about one volume: the inherited alert fields, plus the volume's name and the
 * names of the disks on it.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using Intel.RST.HSBS.Common;

namespace Intel.RST.HSBS.Service.IAStorAlertManagement
{
    public class IAStorVolumeAlert : IAStorAlert
    {
        private string volumeName;
        /// <summary>
        /// The caller's list is stored by reference, not copied, so later changes the caller makes
        /// to it show up here.
        /// </summary>
        public List<string> disksOnVolume;

        public string VolumeName
        {
            get { return volumeName; }
            set { volumeName = value; }
        }

        /// <summary>
        /// Assigns every field directly and checks no argument, so a null name or list is kept as
        /// null.
        /// </summary>
        public IAStorVolumeAlert(string healthDefinitionName, string description,
            IAStorAlertManager.AlertType alertType, string alertTypeName, string volumeName, List<string> disksOnVolume)
        {
            this.healthDefinitionName = healthDefinitionName;
            this.description = description;
            this.alertType = alertType;
            this.alertTypeName = alertTypeName;
            this.volumeName = volumeName;
            this.disksOnVolume = disksOnVolume;
        }
    }
}
