/*
 * Runs each uninstall step in fixed order from four arguments: args[0] names the process and
 * service to stop, args[1] and args[2] feed the questionnaire, args[3] the partner uninstall.
 */
using InstMgr;

namespace Uninstall
{
    class Program
    {
        static void Main(string[] args)
        {
            InstallManagement.KillApp(args[0]);
            InstallManagement.KillServiceForUninstall(args[0]);
            InstallManagement.UnRegisterExtensions();
            InstallManagement.ClearUpdatesFolder();
            InstallManagement.LaunchUninstallQuestionnaire(args[1], args[2]);
            InstallManagement.launchPartnerUninstall(args[3]);
            InstallManagement.DeleteEverything();
        }
    }
}
