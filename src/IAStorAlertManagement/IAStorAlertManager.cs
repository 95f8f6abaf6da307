using Intel.RST.HSBS.Common;
using Microsoft.WindowsServerSolutions.Common;
using Microsoft.WindowsServerSolutions.NetworkHealth.AlertFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;

namespace Intel.RST.HSBS.Service.IAStorAlertManagement
{
	/// <summary>
	/// Provides methods to set and clear IAStor alerts in the Microsoft.WindowsServerSolutions.NetworkHealth.AlertFramework.LocalAlertManager
	/// </summary>
	public class IAStorAlertManager
	{
		/// <summary>
		/// Descriptions form the suffix of health definition names, so renaming one makes
		/// ClearRelatedAlerts stop matching alerts raised under the old name. DiskAlertType (0xf)
		/// and VolumeAlertType (0xf0) are masks rather than real alerts. Volume codes start at 0x11
		/// so they share bits with the 0xf0 mask.
		/// </summary>
		public enum AlertType
		{
			[Description("Failed")]
			DiskFailed = 0x1,
			[Description("Offline")]
			DiskOffline = 0x2,
			[Description("SmartEvent")]
			DiskSmartEvent = 0x3,
			[Description("Removed")]
			DiskRemoved = 0x4,
			[Description("Unsupported")]
			UnsupportedDiskPresent = 0x5,
			[Description("Added")]
			DiskAdded = 0x6,
			[Description("VolumeDegraded")]
			VolumeDegraded = 0x11,
			[Description("VolumeFailed")]
			VolumeFailed = 0x12,
			[Description("VolumeInitializing")]
			VolumeInitializing = 0x13,
			[Description("VolumeRebuilding")]
			VolumeRebuilding = 0x14,
			[Description("VolumeVerifying")]
			VolumeVerifying = 0x15,
			[Description("VolumeVerifyFixing")]
			VolumeVerifyFixing = 0x16,
			[Description("VolumeMigrating")]
			VolumeMigrating = 0x17,
			[Description("VolumeInitializeComplete")]
			VolumeInitializeComplete = 0x18,
			[Description("VolumeRebuildComplete")]
			VolumeRebuildComplete = 0x19,
			[Description("VolumeVerifyStop")]
			VolumeVerifyStop = 0x20,
			[Description("VolumeVerifyFixStop")]
			VolumeVerifyFixStop = 0x21,
			[Description("MigrationComplete")]
			VolumeMigrationComplete = 0x22,
			[Description("VolumeNotPresent")]
			VolumeNotPresent = 0x23,
			[Description("VolumeDetected")]
			VolumeDetected = 0x24,
			[Description("DiskMissing")]
			DiskMissing = 0x25,
			[Description("AlertTypeUnkown")]
			AlertTypeUnknown = 0x00,
			[Description("DiskAlertType")]
			DiskAlertType = 0xf,
			[Description("VolumeAlertType")]
			VolumeAlertType = 0xf0
		}

		private IAStorAlertManager localAlertManager;
		public IAStorAlertManager AlertManager
		{
			get { return localAlertManager; }
			set { localAlertManager = value; }
		}

		/// <summary>
		/// This one framework connection is reused across Connect and Disconnect cycles.
		/// </summary>
		private LocalAlertManager alertManager = new LocalAlertManager();
		private string fileName = "C:\\Program Files\\Windows Server\\Bin\\FeatureDefinitions\\Intel Rapid Storage Technology\\Definition.xml";
		private string feature = "IntelRSTHealthFeature";
		/// <summary>
		/// Maps a newly raised alert type to the earlier alert types it makes stale. Types with no
		/// entry clear nothing.
		/// </summary>
		private Dictionary<AlertType, List<AlertType>> AlertReplacementTable;
		/// <summary>
		/// Set to true only after Connect and EvaluateAlerts both succeed. The close and timeout
		/// handlers reset it, so the next SetAlert reconnects.
		/// </summary>
		private bool connected = false;

		public IAStorAlertManager()
		{
			InitializeAlertReplacementTable();
		}

		/// <summary>
		/// Populate the list of earlier related alerts against which it would get compared
		/// and all the related alerts that need to be cleared or updated
		/// </summary>
		public void InitializeAlertReplacementTable()
		{
			// Every key is added exactly once, because Dictionary.Add throws on a duplicate key.
			// Calling this method again rebuilds the table from scratch.
			AlertReplacementTable = new Dictionary<AlertType, List<AlertType>>();
			AlertReplacementTable.Add(AlertType.DiskSmartEvent, new List<AlertType>());
			AlertReplacementTable[AlertType.DiskSmartEvent].Add(AlertType.DiskAdded);
			AlertReplacementTable[AlertType.DiskSmartEvent].Add(AlertType.DiskFailed);
			AlertReplacementTable[AlertType.DiskSmartEvent].Add(AlertType.DiskOffline);

			AlertReplacementTable.Add(AlertType.DiskAdded, new List<AlertType>());
			AlertReplacementTable[AlertType.DiskAdded].Add(AlertType.DiskRemoved);

			AlertReplacementTable.Add(AlertType.DiskFailed, new List<AlertType>());
			AlertReplacementTable[AlertType.DiskFailed].Add(AlertType.DiskSmartEvent);
			AlertReplacementTable[AlertType.DiskFailed].Add(AlertType.DiskAdded);
			AlertReplacementTable[AlertType.DiskFailed].Add(AlertType.DiskOffline);

			AlertReplacementTable.Add(AlertType.DiskOffline, new List<AlertType>());
			AlertReplacementTable[AlertType.DiskOffline].Add(AlertType.DiskRemoved);

			AlertReplacementTable.Add(AlertType.DiskRemoved, new List<AlertType>());
			AlertReplacementTable[AlertType.DiskRemoved].Add(AlertType.DiskSmartEvent);
			AlertReplacementTable[AlertType.DiskRemoved].Add(AlertType.DiskAdded);
			AlertReplacementTable[AlertType.DiskRemoved].Add(AlertType.DiskFailed);
			AlertReplacementTable[AlertType.DiskRemoved].Add(AlertType.DiskOffline);
			AlertReplacementTable[AlertType.DiskRemoved].Add(AlertType.UnsupportedDiskPresent);

			AlertReplacementTable.Add(AlertType.UnsupportedDiskPresent, new List<AlertType>());
			AlertReplacementTable[AlertType.UnsupportedDiskPresent].Add(AlertType.DiskRemoved);

			AlertReplacementTable.Add(AlertType.VolumeDegraded, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeDegraded].Add(AlertType.VolumeDetected);
			AlertReplacementTable[AlertType.VolumeDegraded].Add(AlertType.VolumeInitializing);
			AlertReplacementTable[AlertType.VolumeDegraded].Add(AlertType.VolumeMigrating);
			AlertReplacementTable[AlertType.VolumeDegraded].Add(AlertType.VolumeRebuilding);
			AlertReplacementTable[AlertType.VolumeDegraded].Add(AlertType.VolumeVerifyFixing);
			AlertReplacementTable[AlertType.VolumeDegraded].Add(AlertType.VolumeVerifying);

			AlertReplacementTable.Add(AlertType.VolumeDetected, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeDetected].Add(AlertType.DiskAdded);
			AlertReplacementTable[AlertType.VolumeDetected].Add(AlertType.DiskFailed);
			AlertReplacementTable[AlertType.VolumeDetected].Add(AlertType.DiskOffline);

			AlertReplacementTable.Add(AlertType.VolumeFailed, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeFailed].Add(AlertType.VolumeDegraded);
			AlertReplacementTable[AlertType.VolumeFailed].Add(AlertType.VolumeInitializing);
			AlertReplacementTable[AlertType.VolumeFailed].Add(AlertType.VolumeMigrating);
			AlertReplacementTable[AlertType.VolumeFailed].Add(AlertType.VolumeRebuilding);
			AlertReplacementTable[AlertType.VolumeFailed].Add(AlertType.VolumeVerifyFixing);
			AlertReplacementTable[AlertType.VolumeFailed].Add(AlertType.VolumeVerifying);

			AlertReplacementTable.Add(AlertType.VolumeInitializeComplete, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeInitializeComplete].Add(AlertType.VolumeInitializing);

			AlertReplacementTable.Add(AlertType.VolumeMigrationComplete, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeMigrationComplete].Add(AlertType.VolumeMigrating);

			AlertReplacementTable.Add(AlertType.VolumeMigrating, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeMigrating].Add(AlertType.DiskMissing);
			AlertReplacementTable[AlertType.VolumeMigrating].Add(AlertType.DiskAdded);
			AlertReplacementTable[AlertType.VolumeMigrating].Add(AlertType.DiskFailed);
			AlertReplacementTable[AlertType.VolumeMigrating].Add(AlertType.DiskOffline);

			AlertReplacementTable.Add(AlertType.VolumeNotPresent, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.DiskMissing);
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.VolumeDegraded);
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.VolumeDetected);
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.VolumeFailed);
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.VolumeInitializing);
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.VolumeMigrating);
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.VolumeRebuilding);
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.VolumeVerifyFixing);
			AlertReplacementTable[AlertType.VolumeNotPresent].Add(AlertType.VolumeVerifying);


			AlertReplacementTable.Add(AlertType.VolumeRebuildComplete, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeRebuildComplete].Add(AlertType.VolumeRebuilding);

			AlertReplacementTable.Add(AlertType.VolumeRebuilding, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeRebuilding].Add(AlertType.DiskMissing);
			AlertReplacementTable[AlertType.VolumeRebuilding].Add(AlertType.DiskAdded);
			AlertReplacementTable[AlertType.VolumeRebuilding].Add(AlertType.DiskOffline);
			AlertReplacementTable[AlertType.VolumeRebuilding].Add(AlertType.VolumeDegraded);
			AlertReplacementTable[AlertType.VolumeRebuilding].Add(AlertType.VolumeFailed);

			AlertReplacementTable.Add(AlertType.VolumeVerifyFixStop, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeVerifyFixStop].Add(AlertType.VolumeVerifyFixing);

			AlertReplacementTable.Add(AlertType.VolumeVerifyStop, new List<AlertType>());
			AlertReplacementTable[AlertType.VolumeVerifyStop].Add(AlertType.VolumeVerifying);
		}

		/// <summary>
		/// Returning the status of connection to the alert manager
		/// </summary>
		public bool Connected
		{
			get { return connected; }
		}

		public string Feature
		{
			get { return feature; }
		}

		/// <summary>
		/// Writes the definition.xml file based on the definitions present in the system
		/// </summary>
		/// <returns>True if file generated successfully</returns>
		public bool CreateDynamicHealthDefinitions()
		{
			XmlDocument healthdefinition = new XmlDocument();
			try
			{
				XmlDeclaration xmldecl;
				// The empty standalone argument leaves the standalone attribute out of the
				// declaration.
				xmldecl = healthdefinition.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
				// DocumentElement is still null at this point, so InsertBefore with a null
				// reference appends the declaration as the first node.
				XmlElement root = healthdefinition.DocumentElement;
				healthdefinition.InsertBefore(xmldecl, root);

				XmlElement featurexml;
				const string xmlnsxsi = "http://www.w3.org/2001/XMLSchema-instance";
				featurexml = healthdefinition.CreateElement("Feature");
				// This sets the default namespace only as an attribute. Child elements created
				// without a namespace URI may be written with an explicit empty xmlns.
				featurexml.SetAttribute("xmlns", "http://schemas.microsoft.com/WindowsServerSolutions/2010/03/Health");
				XmlAttribute attr = healthdefinition.CreateAttribute("xsi", "schemaLocation", xmlnsxsi);
				attr.Value = "http://schemas.microsoft.com/WindowsServerSolutions/2010/03/Health ..\\..\\Engine\\FeatureSchema.xsd";
				featurexml.SetAttributeNode(attr);
				featurexml.SetAttribute("Name", feature);
				featurexml.SetAttribute("Title", "HealthFeatureTitle");
				
				XmlElement healthDefinitionsXml;
				healthDefinitionsXml = healthdefinition.CreateElement("HealthDefinitions");
				// The health definition child elements are supplied by RSTObjectCollection, so the
				// file reflects the disks and volumes currently known.
				RSTObjectCollection.Instance.CreateHealthDefinitionElements(healthdefinition, healthDefinitionsXml);
				featurexml.AppendChild(healthDefinitionsXml);

				healthdefinition.AppendChild(featurexml);
				// This overwrites any existing file. Failures such as a missing folder or denied
				// access are logged with id 100 and return false.
				healthdefinition.Save(fileName);
				return true;
			}
			catch (Exception ex)
			{
				EventLogger.Instance.LogException(ex, 100);
				return false;
			}
		}

		/// <summary>
		/// Opens a connection to the alertmanager
		/// </summary>
		/// <returns>True if the connection is successfully opened</returns>
		public bool OpenConnection()
		{
			// A failed attempt leaves connected false, so every later SetAlert retries the whole
			// sequence. A failure after the handlers are attached leaves them in place, so a retry
			// removes that copy before attaching them again.
			if (!connected)
			{
				try
				{
					EventLogger.Instance.LogInformationMessage("Connecting to Alert manager");
					// The Windows Server Solutions environment must be initialized before
					// LocalAlertManager can connect.
					WindowsServerSolutionsEnvironment.Initialize();

					//Making the connection
					alertManager.Connect();

					//register the event handler for headless server in case the connection is shut down
					alertManager.ConnectionClosed -= alertManager_ConnectionClosed;
					alertManager.ConnectionTimeout -= alertManager_ConnectionTimeout;
					alertManager.ConnectionClosed += new EventHandler<EventArgs>(alertManager_ConnectionClosed);
					alertManager.ConnectionTimeout += new EventHandler<EventArgs>(alertManager_ConnectionTimeout);

					//Evaluate Alerts to improve the case where several service restarts have caused a wait for an event that may not arrive
					alertManager.EvaluateAlerts();
					// Set only after EvaluateAlerts returns, so an exception there keeps the
					// manager marked as disconnected.
					connected = true;
					return connected;
				}
				catch
				{
					EventLogger.Instance.LogEventMessage("Failed to initialize HSBS alerting", EventLogEntryType.Error, 200);
					return connected;
				}
			}
			else
			{
				//Already connected to the alert manager,no need to do anything
				return connected;
			}

		}

		/// <summary>
		/// Event handler for when the connection to the alertmanager times out
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void alertManager_ConnectionTimeout(object sender, EventArgs e)
		{
			EventLogger.Instance.LogInformationMessage("Connection to alert manager timed out");
			connected = false;
		}

		/// <summary>
		/// Event handler for when the connection to the alertmanager is closed
		/// This might happen if the Health service is shutdown/restarted.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void alertManager_ConnectionClosed(object sender, EventArgs e)
		{
			EventLogger.Instance.LogInformationMessage("Connection to alert manager closed");
			connected = false;
		}

		/// <summary>
		/// Closes the connection with the alertmanger
		/// </summary>
		public void CloseConnection()
		{
			//Remove the event handlers
			alertManager.ConnectionClosed -= new EventHandler<EventArgs>(alertManager_ConnectionClosed);
			// Removing through a new delegate works because delegates for the same method on the
			// same instance compare equal.
			alertManager.ConnectionTimeout -= new EventHandler<EventArgs>(alertManager_ConnectionTimeout);
			// Cleared before Disconnect so that a throw from Disconnect cannot leave the flag
			// claiming a live connection.
			connected = false;
			
			alertManager.Disconnect();
			EventLogger.Instance.LogInformationMessage("Alert manager connection closed");
		}

		/// <summary>
		/// Sets an alert in the alertmanager if needed
		/// </summary>
		/// <param name="healthDefinitionName">The health definition name for the alert</param>
		/// <param name="description">Alert description</param>
		/// <returns>True if alert was successfully set</returns>
		public bool SetAlert(string healthDefinitionName, string description, bool clearExistingAlert = true)
		{
			try
			{
				//Open the connection if not already open
				OpenConnection();

				//Getting the alert if already present
				Alert alert = alertManager.GetLocalAlert(feature, healthDefinitionName);

				//if the alert is present, clear it first. This ensures that the associated event viewer alert gets a new entry
				//and event sent to UI/Restful gets a new createdEvent.createtime
				if (clearExistingAlert && alert != null && !alert.IsSuppressed)
				{
					alertManager.ClearLocalAlert(feature, healthDefinitionName);
				}

				//Raise the alert
				alertManager.RaiseLocalAlert(feature, healthDefinitionName, description);
				return true;
			}
			catch (Exception ex)
			{
				EventLogger.Instance.LogException(ex, 300);
				return false;
			}
		}

		/// <summary>
		/// Clear all alerts
		/// </summary>
		public void ClearAllRSTAlerts()
		{
			//Get all alerts again
			IEnumerable<Alert> allAlerts = alertManager.GetAllLocalAlerts();
			// Clearing while enumerating assumes GetAllLocalAlerts returns a snapshot rather than
			// a live view.
			foreach (Alert allAlert in allAlerts)
			{
				//Remove only local Intel RST alerts
				if (allAlert.FeatureName == feature && !allAlert.IsSuppressed)
				{
					alertManager.ClearLocalAlert(feature, allAlert.HealthDefinitionName);
				}
			}
		}

		/// <summary>
		/// Clear the represented corresponding Health Alert (task in Hub) in the event viewer from alert framework
		/// </summary>
		/// <param name="alertObject"></param>
		public void ClearRelatedAlerts(IAStorAlert alertObject)
		{
			// The exact type is compared, so a subclass of IAStorDiskAlert or IAStorVolumeAlert
			// clears nothing. Null input and types with no table entry are ignored as well.
			if (alertObject != null && alertObject.GetType() == typeof(IAStorDiskAlert))
			{
				if (AlertReplacementTable != null && AlertReplacementTable.ContainsKey(alertObject.Type))
				{
					List<AlertType> relatedAlert = AlertReplacementTable[alertObject.Type];

					//Get all local alert object from class
					IEnumerable<Alert> allAlerts = alertManager.GetAllLocalAlerts();

					foreach (Alert allAlert in allAlerts)
					{
						//Ahh to match same feature and this IAStorAgent only
						if (allAlert.FeatureName == feature)
						{
							foreach (AlertType item in relatedAlert)
							{
								// A disk alert's name is the resource prefix, then the port
								// number, then the description. Only alerts on the same port as
								// the incoming alert are cleared, compared without regard to case.
								if (allAlert.HealthDefinitionName.Equals(Resource.A_10_5_5_2 + ((IAStorDiskAlert)alertObject).PortNumber + item.ToDescription(), StringComparison.CurrentCultureIgnoreCase))
								{
									alertManager.ClearLocalAlert(allAlert.FeatureName, allAlert.HealthDefinitionName);
								}
							}
						}
					}
				}
			}
			else if (alertObject != null && alertObject.GetType() == typeof(IAStorVolumeAlert))
			{
				if (AlertReplacementTable != null && AlertReplacementTable.ContainsKey(alertObject.Type))
				{
					List<AlertType> relatedAlert = AlertReplacementTable[alertObject.Type];

					//Get all local alert object from class
					IEnumerable<Alert> allAlerts = alertManager.GetAllLocalAlerts();

					foreach (Alert allAlert in allAlerts)
					{
						//Ahh to match same feature and this IAStorAgent only
						if (allAlert.FeatureName == feature)
						{
							foreach (AlertType item in relatedAlert)
							{
								// Any bit in 0xf0 marks a volume-level alert, whose health
								// definition name is its bare description. Disk codes 0x1 to 0x6
								// have no high-nibble bits. DiskMissing (0x25) also passes this
								// test, so it is matched as a bare name here rather than per port.
								if ((item & AlertType.VolumeAlertType) > 0)
								{
									if (allAlert.HealthDefinitionName.Equals(item.ToDescription(),StringComparison.CurrentCultureIgnoreCase))
									{
										alertManager.ClearLocalAlert(allAlert.FeatureName, allAlert.HealthDefinitionName);
									}
								}
								else if ((item & AlertType.DiskAlertType) == item)
								{
									foreach (String port in ((IAStorVolumeAlert)alertObject).disksOnVolume)
									{
										// Unlike the disk branch above, this match uses the
										// literal prefix and is case-sensitive. Example: port "2"
										// with DiskAdded gives "DiskOnPort2Added".
										if (allAlert.HealthDefinitionName.Equals("DiskOnPort" + port + item.ToDescription()))
										{
										   alertManager.ClearLocalAlert(allAlert.FeatureName, allAlert.HealthDefinitionName);
										}
									}
								}

							}
						}
					}
				}
			}

		}
	}
}
