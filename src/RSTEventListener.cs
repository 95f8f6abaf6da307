/*
 * Connects the RST service to the alert manager. OpenConnection builds an event translator over
 * the service's data model and watches for the service dropping. StartEventProcessing then sends
 * storage-change events from the service's event sink into the translator and handles the disk and
 * volume events it raises by clearing related alerts and setting new ones. RaisePendingAlerts runs
 * at most once per connection: it scans the current model and sets an alert for each disk and
 * volume in a listed non-normal state. CloseConnection removes the subscriptions and resets the
 * flags, so the open, start, raise order can run again.
 */
using System;
using System.Collections.Generic;
using IAStorUtil;
using IAStorUtil.Events;
using IAStorUtil.Remoting;
using Intel.RST.HSBS.Service.IAStorAlertManagement;
using Intel.RST.HSBS.Common;

namespace Intel.RST.HSBS.Service
{
    public class RSTEventListener
    {
        //Flags
        private bool connected = false;
        /// <summary>
        /// Set only by StartEventProcessing and cleared only by CloseConnection. It keeps the
        /// handlers from being subscribed twice, which would run each handler twice per event.
        /// </summary>
        private bool eventProcessingActive = false;

        //Member Variables
        private bool pendingAlertsRaised = false;
        /// <summary>
        /// Used only behind the connected or eventProcessingActive flags, and both of them imply
        /// that OpenConnection has already created it.
        /// </summary>
        private EventTranslator rstEventTranslator = null;

        /// <summary>
        /// Must be assigned through AlertManager before RaisePendingAlerts runs or any event is
        /// handled, because every alert path calls it without a null check. In the event handlers a
        /// null manager ends in the catch block and is only logged.
        /// </summary>
        private IAStorAlertManager localAlertManager = null;
        /// <summary>
        /// Refreshed from the data model by the Raise methods and from each volume event, and read
        /// by GetPortNameByPortId, so disk names resolve against the model last loaded there.
        /// </summary>
        private SystemData data;

        public bool Connected
        {
            get { return this.connected; }
        }
        public bool EventProcessingActive
        {
            get { return this.eventProcessingActive; }
        }

        public IAStorAlertManager AlertManager
        {
            get { return localAlertManager; }
            // Replacing the manager affects every later alert call; alerts already set on the
            // previous manager are left as they are.
            set { localAlertManager = value; }
        }

        /// <summary>
        /// Does no work; OpenConnection must be called before any other member is used.
        /// </summary>
        public RSTEventListener()
        {
            
        }

        // Opens connection to RST service and registers for connection changes.
        public bool OpenConnection()
        {
            // Any exception here, from the data model or from the subscription, is logged, and the
            // connected flag is returned as it stood at the point of failure.
            try
            {
                //create the event translator
                rstEventTranslator = new EventTranslator(ServiceConnection.DataModel);
                // Only a non-null model counts as connected. The translator above is still built,
                // but every later use of it is gated on this flag.
                if (ServiceConnection.DataModel != null)
                {
                    //mark as connected
                    this.connected = true;
                }
                
                // Registered on every call, including when no model was found, so a drop of the
                // service still triggers CloseConnection. An earlier copy is removed first, so
                // repeated calls keep one handler.
                ServiceConnection.ConnectionChanged -= ServiceConnection_ConnectionChanged;
                ServiceConnection.ConnectionChanged += new ServiceConnection.ConnectionChangedHandler(ServiceConnection_ConnectionChanged);
                
                return this.connected;
            }
            catch (Exception OpenException)
            {
                //log information about this exception
                EventLogger.Instance.LogException(OpenException,100);
            }
            return this.connected;
        }

        /// <summary>
        /// Only a drop is acted on and a true notification does nothing, so after a drop the caller
        /// must call OpenConnection and StartEventProcessing again to resume.
        /// </summary>
        private void ServiceConnection_ConnectionChanged(bool serviceConnected)
        {
            if (serviceConnected == false)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Publishes the current data model to the shared RSTObjectCollection singleton. Returns
        /// false when not connected, and also when the assignment throws, in which case the
        /// exception is logged.
        /// </summary>
        public bool EnumerateRSTObjects()
        {
            try
            {
                if (connected)
                {
                    //enumerate volume objects and build object collection
                    RSTObjectCollection.Instance.RSTsystemData = ServiceConnection.DataModel;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception EnumerateException)
            {
                //log information about this exception
                EventLogger.Instance.LogException(EnumerateException,200);
                return false;
            }

        }
        //start monitoring for RST events
        public bool StartEventProcessing()
        {
            try
            {
                // A second call while active, or any call while not connected, subscribes nothing
                // and just reports the current flag.
                if (false == this.eventProcessingActive && this.connected)
                {
                    rstEventTranslator.DiskHandler += new EventHandler<DiskEventArgs>(DiskEventHandler);
                    rstEventTranslator.VolumeHandler += new EventHandler<VolumeEventArgs>(VolumeEventHandler);
                    // Storage changes from the service's event sink reach
                    // StorageDataChangedEventHandler, which hands them to the translator whose
                    // disk and volume events were attached just above.
                    ServiceConnection.EventSink.StorageDataChanged +=new EventHandler<StorageEventArgs>(StorageDataChangedEventHandler);
                    // Set only after all three subscriptions have been made.
                    this.eventProcessingActive = true;
                }
                return this.eventProcessingActive;
            }
            catch (Exception e)
            {
                //log information about this exception
                EventLogger.Instance.LogException(e,300);
            }
            return this.eventProcessingActive;
        }
        //shut down listener
        public void CloseConnection()
        {
            // The connection-change handler added in OpenConnection is removed whether or not
            // processing was active.
            ServiceConnection.ConnectionChanged -= ServiceConnection_ConnectionChanged;
            // Subscriptions are removed only when StartEventProcessing added them. Removal uses
            // new delegate instances, which works because C# delegates compare equal when they
            // share the same target and method.
            if (this.eventProcessingActive)
            {
                //unsubscribe from events
                ServiceConnection.EventSink.StorageDataChanged -= new EventHandler<StorageEventArgs>(StorageDataChangedEventHandler);
                rstEventTranslator.DiskHandler -= new EventHandler<DiskEventArgs>(DiskEventHandler);
                rstEventTranslator.VolumeHandler -= new EventHandler<VolumeEventArgs>(VolumeEventHandler);

                this.eventProcessingActive = false;
            }
            // The service connection is closed at most once per open, guarded by the connected
            // flag. Pending alerts are raised again after the next open, since the storage
            // system may have changed while the connection was down.
            if (true == this.connected)
            {
                ServiceConnection.Close();
                this.connected = false;
                this.pendingAlertsRaised = false;
                EventLogger.Instance.LogInformationMessage("Connection to event listener closed");
            }
            
        }
        /// <summary>
        /// Sets one alert for each disk in the current model whose state is Missing, Failed,
        /// Offline, Eeh or SmartEventTriggered. Normal and all other states are skipped. Disk names
        /// come from the model's port table, and nothing happens when the model is null.
        /// </summary>
        public void RaisePendingDiskAlerts()
        {
            string alertDescription = "";
            string alertMessage = "";
            // Reloads the shared data field, so the port lookups below resolve against this same
            // model.
            data = ServiceConnection.DataModel;
            string diskName = "";

            if (data != null)
            {
                bool alertNeeded = true;

                //Enumerate Disks 
                foreach (DiskTable disk in data.Disks)
                {
                    // Reset for every disk, because the default branch sets it to false and would
                    // otherwise suppress the next disk's alert.
                    alertNeeded = true;
                    // May be null when no port matches, and string.Format then renders the name as
                    // empty text. Example: a Failed disk on port id 2 has port 2's name formatted
                    // into both the message and the description.
                    diskName = GetPortNameByPortId(disk.PortId);
                    //create an alert for the state of disk                    
                    switch (disk.State)
                    {
                        case DiskState.Normal:
                            // continue skips the SetAlert call at the end of the loop for this
                            // disk.
                            continue;
                            

                        case DiskState.Missing:
                            alertMessage = Resource.A_10_5_5_52;
                            alertDescription = Resource.A_10_5_5_64 + "\n" + Resource.A_10_5_5_51 ;
                            break;

                        case DiskState.Failed:
                            alertMessage = string.Format(Resource.A_10_5_5_53, diskName);
                            alertDescription = string.Format(Resource.A_10_5_5_54, diskName) + "\n" + Resource.A_10_5_5_51;
                            break;

                        case DiskState.Offline:
                            alertMessage = string.Format(Resource.A_10_5_5_5, diskName);
                            alertDescription = string.Format(Resource.A_10_5_5_65, diskName) + "\n" + Resource.A_10_5_5_51;
                            break;

                        case DiskState.Eeh:
                            alertMessage = string.Format(Resource.A_10_5_5_58, diskName);
                            alertDescription = string.Format(Resource.A_10_5_5_57, diskName) + "\n" + Resource.A_10_5_5_51;
                            break;

                        case DiskState.SmartEventTriggered:
                            alertMessage = string.Format(Resource.A_10_5_5_62, diskName);
                            alertDescription = string.Format(Resource.A_10_5_5_61, diskName) + "\n" + Resource.A_10_5_5_51;
                            break;

                        // Any state not listed above raises nothing.
                        default:
                            alertNeeded = false;
                            break;
                    }

                    if (alertNeeded)
                        localAlertManager.SetAlert(alertMessage, alertDescription, true);
                }
            }
        }
        /// <summary>
        /// Runs the same scan as for disks, over volumes. Each volume that is not Normal and is in
        /// one of the seven listed states gets an alert formatted with its VolumeName; other states
        /// get none, and nothing happens when the model is null.
        /// </summary>
        public void RaisePendingVolumeAlerts()
        {
            string alertDescription = "";
            string alertMessage = "";

            // Determine the current volume state and raise the appropriate alert if not in a normal state
            data = ServiceConnection.DataModel;
            bool alertNeeded = true;
            if (data != null)
            {
                //Enumerate Volumes 
                foreach (VolumeTable volume in data.Volumes)
                {
                    // Reset for every volume, for the same reason as in the disk scan.
                    alertNeeded = true;

                    // Normal volumes are filtered out here, so the switch never sees them.
                    if ((volume.State != VolumeState.Normal))
                    {
                        switch (volume.State)
                        {

                            case VolumeState.Initializing:
                                alertMessage = Resource.A_10_5_5_24;
                                alertDescription = string.Format(Resource.A_10_5_5_88, volume.VolumeName);
                                break;

                            case VolumeState.VerifyingAndFixing:
                                alertMessage = Resource.A_10_5_5_25;
                                alertDescription = string.Format(Resource.A_10_5_5_89, volume.VolumeName);
                                break;

                            case VolumeState.Migrating:
                                alertMessage = Resource.A_10_5_5_23;
                                alertDescription = string.Format(Resource.A_10_5_5_90, volume.VolumeName) + "\n" + Resource.A_10_5_5_96;
                                break;

                            case VolumeState.Degraded:
                                alertMessage = Resource.A_10_5_5_15;
                                alertDescription = string.Format(Resource.A_10_5_5_82, volume.VolumeName) + "\n" + Resource.A_10_5_5_51;
                                break;

                            case VolumeState.Failed:
                                alertMessage = Resource.A_10_5_5_16;
                                alertDescription = string.Format(Resource.A_10_5_5_83, volume.VolumeName) + "\n" + Resource.A_10_5_5_51;
                                break;

                            case VolumeState.Rebuilding:
                                alertMessage = Resource.A_10_5_5_22;
                                alertDescription = string.Format(Resource.A_10_5_5_91, volume.VolumeName);
                                break;

                            case VolumeState.Verifying:
                                alertMessage = Resource.A_10_5_5_21;
                                alertDescription = string.Format(Resource.A_10_5_5_92, volume.VolumeName);
                                break;

                            default:
                                alertNeeded = false;
                                break;
                        }

                        if (alertNeeded)
                            localAlertManager.SetAlert(alertMessage, alertDescription, true);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the alert set from the model. It clears every RST alert first, so alerts for
        /// states that are no longer present disappear, and then raises volume alerts before disk
        /// alerts.
        /// </summary>
        public void RaisePendingAlerts()
        {
            
            // Runs once per connection: CloseConnection resets the flag, so a reconnect raises
            // pending alerts again.
            if ((this.connected == true) && (false == this.pendingAlertsRaised))
            {
                //clear any previously created alerts before raising volume alerts
                localAlertManager.ClearAllRSTAlerts();
                RaisePendingVolumeAlerts();
                RaisePendingDiskAlerts();
                // Set even when neither scan raised anything, including when the model was null,
                // so a later call on the same connection does nothing.
                this.pendingAlertsRaised = true;
            }
            
        }
        //Generic method for all EventHandler delegates
        private void StorageDataChangedEventHandler(Object Sender, StorageEventArgs EventInfo)
        {
            try
            {
                // Exceptions from translation are logged and swallowed here, so they do not
                // propagate back into the event sink that raised the event.
                rstEventTranslator.TranslateEvent(Sender, EventInfo);
            }
            catch (Exception e)
            {
                //log information about this exception
                EventLogger.Instance.LogException(e,400);
            }
        }
        /// <summary>
        /// Turns a translated volume event into alert changes. It first collects the port names of
        /// all disks sharing the volume's array id, then maps the event type to an alert type,
        /// message and description. Every recognised event clears the alerts related to the volume
        /// alert it builds. Only the started, degraded and failed events then set a new alert;
        /// completed, created and not-present events only clear. Unrecognised types are logged and
        /// change nothing.
        /// </summary>
        private void VolumeEventHandler(Object Sender, VolumeEventArgs EventInfo)
        {
            try
            {
                string alertDescription = "";
                string alertMessage = "";
                bool alertNeeded = true;
                IAStorAlertManager.AlertType alertType
                    = IAStorAlertManager.AlertType.AlertTypeUnknown;
                string alertTypeName = "";
                IAStorAlert newAlert = null;
                string diskName = "";

                //Get volumes associated Physical disks
                List<string> disksOnVolume = new List<string>();
                uint volumeArrayId = EventInfo.Volume.ArrayId;
                // data must be refreshed before the disk loop, because GetPortNameByPortId reads
                // this field rather than EventInfo.Data.
                data = EventInfo.Data;
                foreach (DiskTable disk in EventInfo.Data.Disks)
                {
                    // Example: for a volume with ArrayId 1, disks with ArrayId 1 on ports named A
                    // and B give disksOnVolume [A, B]; disks on other arrays are ignored.
                    if (disk.ArrayId == volumeArrayId)
                    {
                        // Resolves against the data field, which now holds EventInfo.Data.
                        diskName = GetPortNameByPortId(disk.PortId);
                        // A disk whose port id has no port entry is left out of the list rather
                        // than added as null.
                        if (diskName != null)
                            disksOnVolume.Add(diskName);
                    }
                }

                switch (EventInfo.EventType)
                {
                    case VolumeEventType.InitializationStarted:
                         alertType = IAStorAlertManager.AlertType.VolumeInitializing;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeInitializing);
                         alertMessage = Resource.A_10_5_5_24;
                         alertDescription = string.Format(Resource.A_10_5_5_88, EventInfo.Volume.VolumeName);
                         break;

                    case VolumeEventType.InitializationCompleted:
                         alertType = IAStorAlertManager.AlertType.VolumeInitializeComplete;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeInitializeComplete);
                         alertDescription = string.Format(Resource.A_10_5_5_75, EventInfo.Volume.VolumeName);
                         alertMessage = Resource.A_10_5_5_8;
                         // Completion events only reach ClearRelatedAlerts below; no new alert is
                         // set for them.
                         alertNeeded = false;
                         break;

                    case VolumeEventType.VerifyAndFixStarted:
                         alertType = IAStorAlertManager.AlertType.VolumeVerifyFixing;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeVerifyFixing);
                         alertMessage = Resource.A_10_5_5_25;
                         alertDescription = string.Format(Resource.A_10_5_5_89, EventInfo.Volume.VolumeName);
                         break;

                    case VolumeEventType.VerifyAndFixCompleted:
                         alertType = IAStorAlertManager.AlertType.VolumeVerifyFixStop;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeVerifyFixStop);
                         alertDescription = string.Format(Resource.A_10_5_5_77, EventInfo.Volume.VolumeName);
                         alertMessage = Resource.A_10_5_5_10;
                         alertNeeded = false;
                         break;

                    case VolumeEventType.RebuildStarted:
                         alertType = IAStorAlertManager.AlertType.VolumeRebuilding;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeRebuilding);
                         alertDescription = string.Format(Resource.A_10_5_5_91, EventInfo.Volume.VolumeName);
                         alertMessage = Resource.A_10_5_5_22;
                         break;

                    case VolumeEventType.RebuildCompleted:
                         alertType = IAStorAlertManager.AlertType.VolumeRebuildComplete;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeRebuildComplete);
                         alertDescription = string.Format(Resource.A_10_5_5_84, EventInfo.Volume.VolumeName);
                         alertMessage = Resource.A_10_5_5_17;
                         alertNeeded = false;                         
                         break;

                    case VolumeEventType.VerificationStarted:
                         alertType = IAStorAlertManager.AlertType.VolumeVerifying;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeVerifying);
                         alertMessage = Resource.A_10_5_5_21;
                         alertDescription = string.Format(Resource.A_10_5_5_92, EventInfo.Volume.VolumeName);
                         break;

                    case VolumeEventType.VerificationCompleted:
                         alertType = IAStorAlertManager.AlertType.VolumeVerifyStop;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeVerifyStop);
                         alertDescription = string.Format(Resource.A_10_5_5_87, EventInfo.Volume.VolumeName);
                         alertMessage = Resource.A_10_5_5_20;
                         alertNeeded = false;
                         break;

                    case VolumeEventType.Created:
                         alertType = IAStorAlertManager.AlertType.VolumeDetected;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeDetected);
                         alertDescription = string.Format(Resource.A_10_5_5_78, EventInfo.Volume.VolumeName);
                         alertMessage = Resource.A_10_5_5_11;
                         alertNeeded = false;
                         break;

                    case VolumeEventType.MigrationStarted:
                         alertType = IAStorAlertManager.AlertType.VolumeMigrating;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeMigrating);
                         alertDescription = string.Format(Resource.A_10_5_5_90, EventInfo.Volume.VolumeName) + "\n" + Resource.A_10_5_5_96;
                         alertMessage = Resource.A_10_5_5_23;
                         break;

                    case VolumeEventType.MigrationCompleted:
                         alertType = IAStorAlertManager.AlertType.VolumeMigrationComplete;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeMigrationComplete);
                         alertDescription = string.Format(Resource.A_10_5_5_80, EventInfo.Volume.VolumeName) + "\n" + Resource.A_10_5_5_97;
                         alertMessage = Resource.A_10_5_5_13;
                         alertNeeded = false;
                         break;

                    case VolumeEventType.NotPresent:
                         alertType = IAStorAlertManager.AlertType.VolumeNotPresent;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeNotPresent);
                         // Unlike the other cases, this description is not formatted with the
                         // volume name.
                         alertDescription = Resource.A_10_5_5_81 + "\n" + Resource.A_10_5_5_51;
                         alertMessage = Resource.A_10_5_5_14;
                         alertNeeded = false;
                         break;

                    case VolumeEventType.Degraded:
                         alertType = IAStorAlertManager.AlertType.VolumeDegraded;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeDegraded);
                         alertDescription = string.Format(Resource.A_10_5_5_82, EventInfo.Volume.VolumeName) + "\n" + Resource.A_10_5_5_51;
                         alertMessage = Resource.A_10_5_5_15;
                         break;

                    case VolumeEventType.Failed:
                         alertType = IAStorAlertManager.AlertType.VolumeFailed;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.VolumeFailed);
                         alertDescription = string.Format(Resource.A_10_5_5_83, EventInfo.Volume.VolumeName) + "\n" + Resource.A_10_5_5_51;
                         alertMessage = Resource.A_10_5_5_16;
                         break;

                    // Returns before ClearRelatedAlerts, so an unknown event type leaves existing
                    // alerts untouched.
                    default:
                        EventLogger.Instance.LogInformationMessage("An undefined volume event occurred");
                        return;
                }

                // The built alert goes only to ClearRelatedAlerts; SetAlert receives the message
                // and description strings instead.
                newAlert = new IAStorVolumeAlert(alertMessage, alertDescription, alertType, alertTypeName, EventInfo.Volume.VolumeName,disksOnVolume);
                localAlertManager.ClearRelatedAlerts(newAlert);
                if (alertNeeded)
                    localAlertManager.SetAlert(alertMessage, alertDescription, true);   
            }
            catch (Exception e)
            {
                //log information about this exception
                EventLogger.Instance.LogException(e,500);
            }
        }
        /// <summary>
        /// Handles a translated disk event in the same way as volume events, keyed by the event's
        /// port name instead of a volume and its disks. Missing, Failed, Removed and SmartEvent map
        /// directly to an alert type, while StateChanged is split by the disk's new state. Each
        /// recognised event clears related alerts and then sets its own.
        /// </summary>
        private void DiskEventHandler(Object Sender, DiskEventArgs EventInfo)
        {
            try
            {
                string alertDescription = "";
                string alertMessage = "";
                IAStorAlertManager.AlertType alertType 
                    = IAStorAlertManager.AlertType.AlertTypeUnknown;
                bool alertNeeded = true;
                string alertTypeName = "";
                IAStorAlert newAlert = null;

                switch (EventInfo.EventType)
                {
                    case DiskEventType.Missing:
                         alertType = IAStorAlertManager.AlertType.DiskMissing;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.DiskMissing);
                         alertDescription = string.Format(Resource.A_10_5_5_50, EventInfo.PortName) + "\n" + Resource.A_10_5_5_51;
                         alertMessage = string.Format(Resource.A_10_5_5_52,EventInfo.PortName); 
                         break;

                    case DiskEventType.Failed:
                         alertType = IAStorAlertManager.AlertType.DiskFailed;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.DiskFailed);
                         alertDescription = string.Format(Resource.A_10_5_5_54, EventInfo.PortName) + "\n" + Resource.A_10_5_5_51;
                         alertMessage = string.Format(Resource.A_10_5_5_53, EventInfo.PortName);
                         break;

                    case DiskEventType.Removed:
                         alertType = IAStorAlertManager.AlertType.DiskRemoved;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.DiskRemoved);
                         alertDescription = string.Format(Resource.A_10_5_5_55, EventInfo.PortName) + "\n" + Resource.A_10_5_5_51;
                         alertMessage = string.Format(Resource.A_10_5_5_56, EventInfo.PortName);
                         break;

                    case DiskEventType.StateChanged:
                         // Eeh maps to UnsupportedDiskPresent and Offline maps to DiskOffline; any
                         // other new state is reported as DiskAdded.
                         if (DiskState.Eeh == EventInfo.AffectedDisk.State)
                         {
                             alertType = IAStorAlertManager.AlertType.UnsupportedDiskPresent;
                             alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.UnsupportedDiskPresent);
                             alertDescription = string.Format(Resource.A_10_5_5_57, EventInfo.PortName) + "\n" + Resource.A_10_5_5_51;
                             alertMessage = string.Format(Resource.A_10_5_5_58, EventInfo.PortName); 
                         }
                         else if (DiskState.Offline == EventInfo.AffectedDisk.State)
                         {
                             alertType = IAStorAlertManager.AlertType.DiskOffline;
                             alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.DiskOffline);
                             alertDescription = string.Format(Resource.A_10_5_5_65, EventInfo.PortName) + "\n" + Resource.A_10_5_5_51;
                             alertMessage = string.Format(Resource.A_10_5_5_5, EventInfo.PortName);
                         }
                         else
                         {
                           alertType = IAStorAlertManager.AlertType.DiskAdded;
                           alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.DiskAdded);
                           alertDescription = string.Format(Resource.A_10_5_5_59, EventInfo.PortName) + "\n" + Resource.A_10_5_5_51;
                           alertMessage = string.Format(Resource.A_10_5_5_60, EventInfo.PortName); 
                         }    
                         break;

                    case DiskEventType.SmartEvent:
                         alertType = IAStorAlertManager.AlertType.DiskSmartEvent;
                         alertTypeName = EnumExtensions.ToDescription(IAStorAlertManager.AlertType.DiskSmartEvent);
                         alertDescription = string.Format(Resource.A_10_5_5_61, EventInfo.PortName) + "\n" + Resource.A_10_5_5_51;
                         alertMessage = string.Format(Resource.A_10_5_5_62, EventInfo.PortName); 
                         break;

                    default:
                              EventLogger.Instance.LogInformationMessage("An undefined disk event occurred");
                         return;
                            
                }
                // Passed only to ClearRelatedAlerts, carrying the alert type and the port name of
                // this event.
                newAlert = new IAStorDiskAlert(alertMessage, alertDescription, alertType, alertTypeName, EventInfo.PortName);
                localAlertManager.ClearRelatedAlerts(newAlert);
                if (alertNeeded)
                    localAlertManager.SetAlert(alertMessage, alertDescription, true);
            }
            catch (Exception e)
            {
                //log information about this exception
                EventLogger.Instance.LogException(e,600);
            }
        }

        /// <summary>
        /// Returns null when no port has this id. Throws if data has not been loaded yet by a Raise
        /// method or a volume event.
        /// </summary>
        private string GetPortNameByPortId(uint portId)
        {
            // A linear scan that returns the first port whose Id matches, so when ids are
            // duplicated the earlier entry wins.
            foreach (PortTable p in data.Ports)
            {
                if (p.Id == portId)
                {
                    return p.PortName;
                }
            }
            return null;
        }
    }
}
