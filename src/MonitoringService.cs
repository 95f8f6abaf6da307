using System;
using System.ServiceProcess;
using System.Threading;
using Intel.RST.HSBS.Common;
using Intel.RST.HSBS.Service.IAStorAlertManagement;

namespace Intel.RST.HSBS.Service
{
    /// <summary>
    /// Windows service that keeps the storage event listener and the alert manager connected,
    /// retrying once per threadDelay on a worker thread.
    /// </summary>
    public class MonitoringService : ServiceBase
    {
        private Thread executionThread;
        private ManualResetEvent stopEvent;
        /// <summary>
        /// Volatile because OnPause and OnContinue write it on the service control thread while
        /// ThreadExecute reads it on the worker thread.
        /// </summary>
        private volatile bool paused;

        private SetWindowsServiceStatus ServiceStatus = new SetWindowsServiceStatus();
        private TimeSpan threadDelay = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Upper bound on how long OnStop and OnShutdown wait for the worker thread, so the service
        /// control call cannot hang.
        /// </summary>
        private TimeSpan onStopTimeout = new TimeSpan(0, 0, 10);

        private IAStorAlertManager alertManager = new IAStorAlertManager();
        private RSTEventListener eventListener = new RSTEventListener();
        private System.ComponentModel.IContainer components = null;

        public MonitoringService()
        {
            EventLogger.Instance.SetCurrentEventSource(EventLogger.EventSource.MonitoringService);
            EventLogger.Instance.CurrentLoggingLevel = System.Diagnostics.EventLogEntryType.Warning;
            try
            {
                // These flags must be set before the service is run; they decide which control
                // requests the service control manager sends.
                this.CanShutdown = true;
                this.CanStop = true;
                this.CanPauseAndContinue = true;
                this.CanHandlePowerEvent = true;
                this.InitializeComponent();
            }
            catch (Exception exc)
            {
                EventLogger.Instance.LogException(exc, 100);
            }
        }

        /// <summary>
        /// Calls OnStart directly, so the worker thread runs as in the service, and OnStop once a
        /// line is read, so the worker thread ends and the process can exit.
        /// </summary>
        public void RunAsConsole(string[] args)
        {
            // Used to run the service in the context of a console for debugging.
            TimeSpan waitForSync = new TimeSpan(0, 0, 10);
            try
            {
                this.OnStart(args);

                // Wait to give the service time to start up.
                Thread.Sleep(waitForSync);
                Console.WriteLine("Press any key to exit...");
                Console.ReadLine();
                this.OnStop();
            }
            catch (Exception exc)
            {
                EventLogger.Instance.LogException(exc, 110);
            }
        }

        /// <summary>
        /// This is the main thread handler.  The thread loops until the 
        /// gracefull stop event is signaled.
        /// </summary>
        public void ThreadExecute()
        {
            bool bStop = false;

            // Exceptions are logged and the loop continues, so a failed connect attempt is retried
            // after the delay instead of ending the thread.
            while (!bStop)
            {
                try
                {
                    // While paused the loop still waits on stopEvent, so a stop request is
                    // honoured during a pause.
                    if (!paused)
                    {
                        // Check if the management client needs to be initialized.
                        CheckAndInitializeDataManagerConnection();

                        // Check if the alert manager connection needs to be initialized.
                        CheckAndInitializeAlertManager();
                    }
                }
                catch (Exception e)
                {
                    EventLogger.Instance.LogException(e, 200);
                }

                // Check to see if the user has cancelled the action or the delay expired.
                bStop = this.stopEvent.WaitOne(threadDelay, true);
            }
        }


        /// <summary>
        /// On start performs:
        /// 1. Creates a manual event reset to control the stop of the thread.
        /// 2. Basic alert manager initialization.
        /// 3. Starts the thread.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                // Delay 5 seconds to allow RST to initialize first.
                DateTime oStartTime = DateTime.Now;
                DateTime oCurrTime;
                TimeSpan oDelta;
                // Busy-waits for the start delay, holding a CPU core for the whole time.
                // TimeSpan.Seconds is only the seconds component, which reaches 5 before any
                // minute boundary, so the loop ends.
                do
                {
                    oCurrTime = DateTime.Now;
                    oDelta = oCurrTime.Subtract(oStartTime);
                } while (oDelta.Seconds < 5);

                // Create the stop event.
                this.stopEvent = new ManualResetEvent(false);

                // Create the monitoring thread.
                executionThread = new Thread(new ThreadStart(this.ThreadExecute));
                // stopEvent must exist before the thread starts, because the loop waits on it on
                // its first pass.
                executionThread.Start();

                // Wait for the thread to actually start running.
                do
                {
                } while (!executionThread.IsAlive);

                // Send a start event to the event log.
                EventLogger.Instance.LogInformationMessage("Intel Rapid Storage Technology Monitoring Service started");
            }
            catch (Exception e)
            {
                // Disconnect.
                eventListener.CloseConnection();
                // Both connections are closed so a failed start leaves nothing open.
                alertManager.CloseConnection();

                EventLogger.Instance.LogException(e, 300);
                // Reports exit code 1062 to the service control manager so the failed start is
                // recorded.
                ServiceStatus.SetStatus(this, ServiceHandle, 1062, 0);
            }
            finally
            {
                // Runs whether or not the start succeeded.
                base.OnStart(args);
            }
        }

        /// <summary>
        /// This method checks and verifies the status of the alert manager.  Essentially it checks the
        /// connection status and re-connects if necessary.
        /// </summary>
        private void CheckAndInitializeAlertManager()
        {
            // Nothing is done while the alert manager is connected and events are processed, so
            // events are started again once either connection comes back.
            if (!alertManager.Connected || !eventListener.EventProcessingActive)
            {
                alertManager.OpenConnection();
                // The listener is given the alert manager before event processing starts.
                eventListener.AlertManager = alertManager;

                // Processing starts only when both connections are up. If the listener connects
                // later, this block runs again on a later pass, since processing is not active.
                if (eventListener.Connected && alertManager.Connected)
                {
                    eventListener.StartEventProcessing();
                    eventListener.RaisePendingAlerts();
                }
            }
        }

        /// <summary>
        /// This method handles the management client connection.
        /// 
        /// Verifies the connection to RST and attempts to re-connect if necessary.
        /// </summary>
        private void CheckAndInitializeDataManagerConnection()
        {
            // Enumeration and dynamic health definitions are rebuilt only after a new connection
            // succeeds, not on every pass.
            if (!eventListener.Connected)
            {
                if (eventListener.OpenConnection())
                {
                    // Load up the storage system.
                    eventListener.EnumerateRSTObjects();

                    // Load up any dynamic health definitions.
                    alertManager.CreateDynamicHealthDefinitions();
                }
            }
        }

        /// <summary>
        /// On pause just sets a flag that is used in the thread loop.
        /// When paused the thread does not do any work.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                this.paused = true;
                EventLogger.Instance.LogInformationMessage("Intel Rapid Storage Technology Monitoring Service paused");
            }
            catch (Exception exc)
            {
                EventLogger.Instance.LogException(exc, 310);
                // 1064 is the code reported to the service control manager for a failed control
                // request; the same code is used for pause, continue, stop and shutdown.
                ServiceStatus.SetStatus(this, ServiceHandle, 1064, 0);
            }
            finally
            {
                base.OnPause();
            }
        }

        /// <summary>
        /// On continue just sets a flag that is used in the thread loop.
        /// Start doing work again.
        /// </summary>
        protected override void OnContinue()
        {
            try
            {
                this.paused = false;
                EventLogger.Instance.LogInformationMessage("Intel Rapid Storage Technology Monitoring Service resumed");
            }
            catch (Exception exc)
            {
                EventLogger.Instance.LogException(exc, 320);
                ServiceStatus.SetStatus(this, ServiceHandle, 1064, 0);
            }
            finally
            {
                base.OnContinue();
            }
        }

        /// <summary>
        /// On stop
        /// 1. Signal the stop event and wait for the thread to stop and the timeout to
        /// expire, just to be sure we don't hang.
        /// 2. Disconnect from RST.
        /// 3. Call base onStop.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // OnStop can be called after OnStart failed before the thread was created, so the
                // thread is checked for null.
                if (this.executionThread != null)
                {
                    this.stopEvent.Set();
                    // After the timeout the thread may still be running; the connections are
                    // closed anyway.
                    this.executionThread.Join(this.onStopTimeout);
                }

                // Disconnect.
                alertManager.CloseConnection();
                eventListener.CloseConnection();

                EventLogger.Instance.LogInformationMessage("Intel Rapid Storage Technology Monitoring Service stopped");
            }
            catch (Exception exc)
            {
                EventLogger.Instance.LogException(exc, 330);
                ServiceStatus.SetStatus(this, ServiceHandle, 1064, 0);
            }
            finally
            {
                base.OnStop();
            }
        }

        /// <summary>
        /// On shutdown stop the thread and disconnect, as on stop.
        /// </summary>
        protected override void OnShutdown()
        {
            try
            {
                // Shutdown repeats the stop sequence, because the service control manager sends a
                // shutdown request and not a stop request when the system shuts down.
                if (this.executionThread != null)
                {
                    this.stopEvent.Set();
                    this.executionThread.Join(this.onStopTimeout);
                }

                // Disconnect.
                alertManager.CloseConnection();
                eventListener.CloseConnection();

                EventLogger.Instance.LogInformationMessage("Intel Rapid Storage Technology Monitoring Service shutting down");
            }
            catch (Exception exc)
            {
                EventLogger.Instance.LogException(exc, 340);
                ServiceStatus.SetStatus(this, ServiceHandle, 1064, 0);
            }
            finally
            {
                base.OnShutdown();
            }
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return base.OnPowerEvent(powerStatus);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Rapid Storage Technology Monitoring Service";
        }

        #endregion
    }
}
