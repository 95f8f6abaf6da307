/*
 * Runs the service executable as a separate Mono process, once in console mode and once hosted by
 * mono-service, inside a fresh folder per test. Start makes that folder the working directory and
 * event log location. The hosted test then drives pause, continue and stop with kill signals
 * against the pid from the lock file. Both tests write storage content and then check the
 * definition file and the raised alerts.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static Intel.RST.HSBS.Service.Tests.Helpers;

namespace Intel.RST.HSBS.Service.Tests
{
    public class ServiceTests
    {
        // The build folder, not the shadow copy that xunit loads the service from.
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Intel.RST.HSBS.Service.exe");

        private static Process Start(string dir, string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            // Redirected so the console test can send the line that ends the run.
            info.RedirectStandardInput = true;
            // Mono's local event log store is placed inside the test folder, so entries from one
            // run stay in that run's folder.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "eventlog");
            return Process.Start(info);
        }

        private static void Signal(int pid, string signal)
        {
            Process.Start("kill", "-" + signal + " " + pid).WaitForExit();
        }

        [Fact]
        public void ConsoleRunRaisesTheAlertsAndExitsAfterALine()
        {
            string dir = NewFolder();
            WriteStorage(dir, "<Port Id='0' Name='0'/><Disk PortId='0' ArrayId='1' State='Failed'/><Volume Name='V' ArrayId='1' State='Degraded'/>");

            Process service = Start(dir, "mono", "\"" + Exe + "\" /console");
            // One empty line is what the console run waits for before it exits.
            service.StandardInput.WriteLine();

            // This waits up to sixty seconds. A process still alive after that is killed so it
            // does not outlive the test, and the assertion below then fails.
            bool exited = service.WaitForExit(60000);
            if (!exited)
                service.Kill();
            Assert.True(exited, "the worker thread kept the process running");
            Assert.True(File.Exists(Path.Combine(dir, DefinitionFile)));
            Assert.Equal(new[] { "DiskOnPort0Failed", "VolumeDegraded" }, AlertNames());
        }

        [Fact]
        public void ServiceConnectsWhenTheStorageServiceComesUpAfterItAndFollowsPauseAndContinue()
        {
            string dir = NewFolder();
            string lockFile = Path.Combine(dir, "service.lock");
            // mono-service detaches and writes the daemon's pid to the lock file. The launcher
            // therefore exits, and the real process is found through that file.
            Start(dir, "mono-service", "-l:\"" + lockFile + "\" -d:\"" + dir + "\" \"" + Exe + "\"").WaitForExit();
            WaitUntil(() => File.Exists(lockFile));
            int pid = int.Parse(File.ReadAllText(lockFile).Trim());
            try
            {
                // After the start delay the alert manager is connected; the storage file is not there yet.
                System.Threading.Thread.Sleep(8000);
                // USR1 pauses a mono-service daemon and USR2 continues it.
                Signal(pid, "USR1");
                System.Threading.Thread.Sleep(1500);
                WriteStorage(dir, "<Port Id='0' Name='0'/><Disk PortId='0' ArrayId='1' State='Normal'/>");
                System.Threading.Thread.Sleep(3000);
                Assert.False(File.Exists(Path.Combine(dir, DefinitionFile)), "connected while paused");

                Signal(pid, "USR2");
                WaitUntil(() => File.Exists(Path.Combine(dir, DefinitionFile)));
                Assert.True(File.Exists(Path.Combine(dir, DefinitionFile)), "not connected after continue");
                // Give the worker a pass to start event processing before the disk fails.
                System.Threading.Thread.Sleep(1500);
                WriteStorage(dir, "<Port Id='0' Name='0'/><Disk PortId='0' ArrayId='1' State='Failed'/>");
                AssertAlerts("DiskOnPort0Failed");
            }
            finally
            {
                // TERM stops the daemon. It is sent in finally so a failed assertion does not
                // leave the daemon running.
                Signal(pid, "TERM");
            }
            WaitUntil(() => !File.Exists("/proc/" + pid));
            Assert.False(File.Exists("/proc/" + pid), "still running after stop");
        }
    }
}
