/*
 * Restarts the Windows shell by killing every process whose name starts with "explore", waiting
 * three seconds, then polling every 200 ms until one is back. If none appears within five seconds,
 * it launches explorer.exe itself. Debug mode is entered around the kills, and any exception
 * silently ends the restart.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace InstMgr
{
    public class RestartExplorer
    {
        private static bool IsExplorerRunning()
        {
            foreach (Process p in Process.GetProcesses())
            {
                if (p.ProcessName.ToLower().StartsWith(@"explore"))
                {
                    return true;
                }
            }
            return false;
        }

        private static void VerifyExplorerRunning()
        {
            DateTime start = DateTime.Now;
            // After 5 s, each further poll that still finds nothing calls Process.Start again, so
            // several launches may occur before a new process is seen.
            while (!IsExplorerRunning())
            {
                Thread.Sleep(200);
                if ((DateTime.Now - start).TotalMilliseconds > 5000)
                {
                    Process.Start("explorer.exe");
                }
            }
        }

        private static void KillExplorerProcesses()
        {
            foreach (Process p in Process.GetProcesses())
            {
                if (p.ProcessName.ToLower().StartsWith(@"explore"))
                {
                    p.Kill();
                }
            }
        }


        public static void Restart()
        {
            try
            {
                Process.EnterDebugMode();
                KillExplorerProcesses();
                Thread.Sleep(3000);
                VerifyExplorerRunning();
                Process.LeaveDebugMode();
            }
            catch (Exception)
            {
            }
        }
    }

}
