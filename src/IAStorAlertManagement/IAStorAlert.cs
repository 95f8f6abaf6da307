/*
 * Defines alert records that pair a health definition name and a description with an alert type
 * from IAStorAlertManager and that type's display name. The abstract base keeps these four values
 * in protected fields, and derived alerts set those fields directly. The disk alert adds a port
 * number, kept as a string.
 */
using System;

namespace Intel.RST.HSBS.Service.IAStorAlertManagement
{
    public abstract class IAStorAlert
    {
        #region Protected member data

        protected string healthDefinitionName;
        protected string description;
        protected string alertTypeName;
        protected IAStorAlertManager.AlertType alertType;

        #endregion

        #region Public member properties

        public string HealthDefinitionName
        {
            get { return this.healthDefinitionName; }
            set { this.healthDefinitionName = value; }
        }

        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public string AlertTypeName
        {
            get { return this.alertTypeName; }
            set { this.alertTypeName = value; }
        }

        public IAStorAlertManager.AlertType Type
        {
            get { return this.alertType; }
            set { this.alertType = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field at its default value: the strings are null and the alert type is zero
        /// until the properties set them.
        /// </summary>
        public IAStorAlert()
        {
        }

        /// <summary>
        /// The alert type comes before its display name here, which is the reverse of the property
        /// order, so callers must pass the arguments in this order.
        /// </summary>
        public IAStorAlert(string _healthDefinitionName, string _description, IAStorAlertManager.AlertType _alertType, string _alertTypeName)
        {
            this.healthDefinitionName = _healthDefinitionName;
            this.description = _description;
            this.alertType = _alertType;
            this.alertTypeName = _alertTypeName;
        }

        #endregion
    };

    internal class IAStorDiskAlert : IAStorAlert
    {
        #region Private member data

        private string portNumber;

        #endregion

        #region Public member properties

        public string PortNumber
        {
            get { return this.portNumber; }
            set { this.portNumber = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs the parameterless base constructor first, then assigns the inherited protected
        /// fields itself. The four shared arguments keep the base constructor's order, and the port
        /// number comes last.
        /// </summary>
        public IAStorDiskAlert(string healthDefinitionName, string description, IAStorAlertManager.AlertType alertType, string alertTypeName, string portNumber)
        {
            this.healthDefinitionName = healthDefinitionName;
            this.description = description;
            this.alertType = alertType;
            this.alertTypeName = alertTypeName;
            this.portNumber = portNumber;
        }

        #endregion
    }

   
}
