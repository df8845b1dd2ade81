/*
 * Registers the service so that it runs under the LocalService account with no credentials, uses
 * the name and display name defined on WorkPlanWebSyncService, and starts automatically.
 * RunInstaller lets installer tools discover this class, and Program adds it to a
 * TransactedInstaller for the install and uninstall switches.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace WorkPlanWebSyncService
{
    [RunInstaller(true)]
    public class WorkPlanWebSyncServiceInstaller : Installer
    {
        public WorkPlanWebSyncServiceInstaller()
        {
            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();

            processInstaller.Account = ServiceAccount.LocalService;
            processInstaller.Username = null;
            processInstaller.Password = null;

            serviceInstaller.ServiceName = WorkPlanWebSyncService.DefaultServiceName;
            serviceInstaller.DisplayName = WorkPlanWebSyncService.DefaultDisplayName;
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
