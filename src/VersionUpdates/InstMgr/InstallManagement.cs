/*
 * Static helpers an uninstaller calls to tear down an installed app. It unregisters the shell
 * context-menu and icon-overlay extensions by piping a registration-tool command into a hidden
 * cmd.exe, then restarts Explorer. It can also kill processes by name, open a questionnaire or
 * partner page through the default URL handler, and delete the updates folder or the whole startup
 * folder. Most steps swallow their exceptions so that one failure does not stop the rest, and
 * progress is appended to the debug log through TxtDebugWriter.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;

namespace InstMgr
{
    public class InstallManagement
    {
        public static void UnRegisterExtensions()
        {
            TxtDebugWriter.outputMessage("Uninstaller is attempting to unregister extensions...");
            // The tool name is built from clr() and arch(). On CLR 4 in a 64-bit process this
            // gives RegisterExtensionDotNet40_x64.exe, and on CLR 2 in a 32-bit process it gives
            // RegisterExtensionDotNet20_x86.exe. The cmd working directory is the executing
            // assembly's folder, so the tool and DLLs are found there.
            runCmdWithArgs(string.Format(@"RegisterExtensionDotNet{0}0_x{1}.exe -u MPCBContextMenu.dll LogicNP.EZShellExtensions.dll", clr(), arch()));
            runCmdWithArgs(string.Format(@"RegisterExtensionDotNet{0}0_x{1}.exe -u MPCBIconOverlays.dll LogicNP.EZShellExtensions.dll", clr(), arch()));
            // The shell is restarted after both unregistrations so that Explorer comes back up
            // without the unregistered extensions.
            RestartExplorer.Restart();
        }

        /// <summary>
        /// The result is based on the process pointer size, not the OS, so a 32-bit process on
        /// 64-bit Windows still gets 86.
        /// </summary>
        private static int arch()
        {
            if (!Is64Bit)
            {
                return 86;
            }
            return 64;
        }

        /// <summary>
        /// Any runtime major version below 4 maps to 2, and 4 or higher maps to 4.
        /// </summary>
        private static int clr()
        {
            if (Environment.Version.Major < 4)
            {
                return 2;
            }
            return 4;
        }

        /// <summary>
        /// Names are compared case-insensitively and without the .exe extension. The try wraps the
        /// whole loop, so the first failing Kill silently ends the search and any later matches
        /// survive.
        /// </summary>
        public static void KillApp(string appName)
        {
            try
            {
                foreach (Process p in Process.GetProcesses())
                {
                    if (p.ProcessName.ToLower() == appName.ToLower())
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Matching is case-sensitive against "BackupStack" or appName. Each kill failure is caught
        /// and logged on its own, and the loop continues.
        /// </summary>
        public static void KillServiceForUninstall(string appName)
        {
            TxtDebugWriter.outputMessage("Attempting to kill service process...");

            foreach (Process proc in Process.GetProcesses())
            {
                if (proc.ProcessName == "BackupStack" ||
                    proc.ProcessName == appName)
                {
                    string status = " Stopped Successfully";
                    try
                    {
                        proc.Kill();
                    }
                    catch
                    {
                        status = " Failed to stop";
                    }
                    TxtDebugWriter.outputMessage(proc.ProcessName + " " + status);
                }
            }
        }

        public static void LaunchUninstallQuestionnaire(string website, string urlEndpoint)
        {
            try
            {
                // Both parts must be non-empty. For example, "site" and "bye" are joined as
                // "site/bye", and a null parent makes ShowHelp open the result as a URL.
                if (!string.IsNullOrEmpty(website) && !string.IsNullOrEmpty(urlEndpoint))
                {
                    Help.ShowHelp(null, website + "/" + urlEndpoint);
                }
            }
            catch (Exception) { }
        }

        public static void launchPartnerUninstall(string partnerId)
        {
            try
            {
                loginToUrl(partnerId, "uninstall");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The endpoint is trimmed of slashes, so "/uninstall/" becomes "uninstall". partnerId is
        /// inserted as the fourth semicolon-separated field of the i parameter. A null endpoint
        /// throws here, and the caller swallows it.
        /// </summary>
        private static void loginToUrl(string partnerId, string endpoint)
        {
            endpoint = endpoint.Trim('/');
            string url = "http://ep.vendor.example/";
            url += "?i=" + string.Format("{0};{1};{2};{3}", 0, 0, 1, partnerId);
            url += "&v=0";
            url += "&t=dotnet;0";
            url += "&p=" + endpoint;
            Help.ShowHelp(null, url);
        }
        public static void ClearUpdatesFolder()
        {
            string appFolder = Application.StartupPath;
            // TrimEnd avoids a doubled backslash when StartupPath already ends with one.
            string folderToCheck = appFolder.TrimEnd('\\') + @"\~updates";
            try
            {
                Directory.Delete(folderToCheck, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The first attempt is a recursive delete of the application's own startup folder. Files
        /// that are in use, such as the running executable, can make it fail partway through.
        /// </summary>
        public static void DeleteEverything()
        {
            string rootFolder = Application.StartupPath;
            string folderToCheck = rootFolder.TrimEnd('\\');
            try
            {
                Directory.Delete(folderToCheck, true);
            }
            catch (Exception)
            {
            }

            // If the folder survives, each remaining top-level file is renamed with a DEL_ prefix,
            // so "app.exe" becomes "DEL_app.exe". Subfolders are not touched.
            if (Directory.Exists(folderToCheck))
            {
                foreach (string fileName in Directory.GetFiles(folderToCheck))
                {
                    try
                    {
                        string shortFilename = Path.GetFileName(fileName);
                        File.Move(fileName, folderToCheck + @"\DEL_" + shortFilename);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static bool Is64Bit
        {
            get { return (Marshal.SizeOf(typeof(IntPtr)) == 8); }
        }

        /// <summary>
        /// The command is written to cmd's stdin rather than passed as /c arguments. Output is read
        /// synchronously into the log.
        /// </summary>
        private static void runCmdWithArgs(string argString)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardInput = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            TxtDebugWriter.outputMessage("cmd run startInfo.WorkingDirectory set to: " + startInfo.WorkingDirectory);

            startInfo.FileName = @"cmd.exe";

            try
            {
                Process p = new Process();
                p.OutputDataReceived += p_OutputDataReceived;

                p.StartInfo = startInfo;
                p.Start();

                p.StandardInput.WriteLine(argString);
                p.StandardInput.Flush();
                // Closing stdin lets cmd reach end of input and exit; otherwise ReadToEnd below
                // would block forever.
                p.StandardInput.Close();

                // Output is read to the end before WaitForExit so that a full output pipe cannot
                // stall the child while this thread waits.
                TxtDebugWriter.outputMessage(p.StandardOutput.ReadToEnd());
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                TxtDebugWriter.OutputException(ex);
            }
        }

        private static void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            TxtDebugWriter.outputMessage(e.Data);
        }
    }
}
