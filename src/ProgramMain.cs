/*
 * Starts the monitoring service in one of two ways: as a console program when the first argument
 * is /console, otherwise as a Windows service.
 */
using System;
using System.ServiceProcess;

namespace Intel.RST.HSBS.Service
{
    static class ProgramMain
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            bool isRunAsConsole = false;
            ServiceBase[] ServicesToRun = null;
            MonitoringService myService = null;
            // The argument is lowercased before comparing, so /CONSOLE also matches; an empty
            // argument list selects service mode.
            if (args.Length > 0 && args[0].ToLower() == "/console")
            {
                isRunAsConsole = true;
            }

            if (isRunAsConsole == true)
            {
                // Running as console    
                myService = new MonitoringService();
                // All arguments, including the switch, are passed on to RunAsConsole.
                myService.RunAsConsole(args);
                System.Environment.ExitCode = 0;
            }
            else
            {
                // Running as service mode
                ServicesToRun = new ServiceBase[] { new MonitoringService() };
                // Hands control to the service control manager and blocks until the service stops.
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
