/*
 * xUnit tests that call InstallManagement against real processes and check the effects.
 * StartUniqueProcess gives each test a sleeping process with a name nothing else shares, so
 * killing by name hits only it. Log checks read debug.txt beside the InstMgr assembly. Parallel
 * runs are disabled because tests share that file and kill every explorer process. The last test
 * runs the Uninstall example under mono and checks its printed lines and that its folder is gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using InstMgr;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstMgr.Tests
{
    public class InstallManagementTests
    {
        /// <summary>
        /// Log file the assertions read, in the InstMgr assembly's directory.
        /// </summary>
        private static readonly string DebugFile = Path.Combine(Path.GetDirectoryName(typeof(InstallManagement).Assembly.Location), "debug.txt");

        private static Process StartUniqueProcess(string prefix, out string name)
        {
            // The "N" format gives 32 hex digits with no hyphens; the first 8 are kept, so "ka"
            // gives a name such as "ka3f2a9c1b".
            name = prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(Path.GetTempPath(), name);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            // The copy runs under the unique name, so its process name matches; "60" keeps it
            // alive longer than any wait here.
            File.Copy("/bin/sleep", path);
            return Process.Start(new ProcessStartInfo(path, "60") { UseShellExecute = false });
        }

        private static void KillExplorers()
        {
            foreach (Process p in Process.GetProcessesByName("explorer"))
            {
                p.Kill();
            }
        }

        [Fact]
        public void KillAppKillsTheNamedProcessWhateverTheCase()
        {
            string name;
            Process p = StartUniqueProcess("ka", out name);
            // Upper-casing the name checks that the match ignores case; WaitForExit returns false
            // after 5000 ms, failing the test.
            InstallManagement.KillApp(name.ToUpper());
            Assert.True(p.WaitForExit(5000));
            // FileName is the copied path, so this removes the whole temp folder.
            Directory.Delete(Path.GetDirectoryName(p.StartInfo.FileName), true);
        }

        [Fact]
        public void KillServiceForUninstallKillsAndLogsTheProcess()
        {
            string name;
            Process p = StartUniqueProcess("ks", out name);
            InstallManagement.KillServiceForUninstall(name);
            Assert.True(p.WaitForExit(5000));
            // The expected text has two spaces before "Stopped".
            Assert.Contains(name + "  Stopped Successfully", File.ReadAllText(DebugFile));
            Directory.Delete(Path.GetDirectoryName(p.StartInfo.FileName), true);
        }

        [Fact]
        public void UnRegisterExtensionsUnregistersBothAndRestartsExplorer()
        {
            Process explorer = Process.Start("explorer.exe");
            try
            {
                InstallManagement.UnRegisterExtensions();
                string log = File.ReadAllText(DebugFile);
                Assert.Contains("Unregistered MPCBContextMenu.dll", log);
                Assert.Contains("Unregistered MPCBIconOverlays.dll", log);
                // The explorer started here must exit and a new one must be running, showing a
                // restart.
                Assert.True(explorer.WaitForExit(1000));
                Assert.NotEmpty(Process.GetProcessesByName("explorer"));
            }
            finally
            {
                KillExplorers();
            }
        }

        [Fact]
        public void UninstallExampleRunsEveryStepAndDeletesItsFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "uninstall" + Guid.NewGuid().ToString("N"));
            // A file inside ~updates gives ClearUpdatesFolder something to remove.
            Directory.CreateDirectory(Path.Combine(folder, "~updates"));
            File.WriteAllText(Path.Combine(folder, "~updates", "update.zip"), "update");
            foreach (string file in new[] { "Uninstall.exe", "InstMgr.dll" })
            {
                // The example runs from the folder it is expected to delete.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            }
            string name;
            Process app = StartUniqueProcess("un", out name);
            try
            {
                // The arguments become args[0] to args[3]; the first expected URL joins args[1]
                // and args[2] with a slash.
                ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(folder, "Uninstall.exe") + " " + name + " http://survey.example survey P7");
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                // ReadToEnd waits until the process closes its output.
                string output = Process.Start(info).StandardOutput.ReadToEnd();
                Assert.Contains("browser: http://survey.example/survey", output);
                Assert.Contains("browser: http://ep.vendor.example/?i=0;0;1;P7&v=0&t=dotnet;0&p=uninstall", output);
                Assert.True(app.WaitForExit(1000));
                Assert.False(Directory.Exists(folder));
                Directory.Delete(Path.GetDirectoryName(app.StartInfo.FileName), true);
            }
            finally
            {
                // Clears explorer processes left by the uninstall's restart.
                KillExplorers();
            }
        }
    }
}
