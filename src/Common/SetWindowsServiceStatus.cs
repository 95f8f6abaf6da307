/*
 * Tells the service control manager that a service has stopped, and passes on a Win32 exit code
 * and a service-specific one. SetStatus also copies the Win32 code into the ServiceBase's
 * ExitCode, so that value is set before the native call is tried.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Intel.RST.HSBS.Common
{
    /// <summary>
    /// Reports a service that failed as stopped to the service control manager.
    /// </summary>
    public class SetWindowsServiceStatus
    {
        private const int SERVICE_WIN32_OWN_PROCESS = 0x10;
        private const int SERVICE_STOPPED = 0x1;

        /// <summary>
        /// Sequential layout keeps these seven ints in their declared order, which is the order the
        /// native status record is read in. Reordering the fields would shift every value into the
        /// wrong slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public int dwServiceType;
            public int dwCurrentState;
            public int dwControlsAccepted;
            public int dwWin32ExitCode;
            public int dwServiceSpecificExitCode;
            public int dwCheckPoint;
            public int dwWaitHint;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref SERVICE_STATUS status);

        public void SetStatus(ServiceBase service, IntPtr handle, int win32ExitCode, int serviceSpecificExitCode)
        {
            service.ExitCode = win32ExitCode;
            // Controls accepted, checkpoint and wait hint are left at zero, so the service reports
            // no accepted controls and no pending progress.
            SERVICE_STATUS status = new SERVICE_STATUS();
            status.dwServiceType = SERVICE_WIN32_OWN_PROCESS;
            status.dwCurrentState = SERVICE_STOPPED;
            status.dwWin32ExitCode = win32ExitCode;
            status.dwServiceSpecificExitCode = serviceSpecificExitCode;
            try
            {
                SetServiceStatus(handle, ref status);
            }
            catch (DllNotFoundException)
            {
                // No service control manager (Mono off Windows): the ExitCode set above is all
                // that is reported.
            }
        }
    }
}
