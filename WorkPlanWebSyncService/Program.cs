/*
 * Entry point that either performs a one-off maintenance action chosen by a command-line switch
 * and exits, or runs the sync. The maintenance actions are installing the service, uninstalling
 * it, or re-saving the configuration with its password encrypted. When the process is started
 * interactively, the sync runs in the foreground through ServiceBootstrapper and Main blocks until
 * it ends; otherwise control passes to the Windows service host.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Mono.Options;
using Fennotor.WorkPlan.WebSync.Configuration.Extensions;

namespace WorkPlanWebSyncService
{
    static class Program
    {
        enum RunMode
        {
            Normal,
            Install,
            Uninstall,
            EncryptPasswords
        }

        static void Main()
        {
            var runmode = RunMode.Normal;

            var options = new OptionSet
            {
                {"install", x => runmode = RunMode.Install},
                {"uninstall", x => runmode = RunMode.Uninstall},
                {"encryptpasswords", x => runmode = RunMode.EncryptPasswords},
            };

            // Each matched switch sets runmode as it is parsed, so when several are given the last
            // one wins; arguments that match no switch, such as the executable path, are returned
            // unprocessed and ignored.
            options.Parse(Environment.GetCommandLineArgs());

            if (runmode != RunMode.Normal)
            {
                // The installers need the path of the service executable, which is passed as the
                // assemblypath context parameter naming the entry assembly.
                var installParams = "/assemblypath=" + Assembly.GetEntryAssembly().Location;
                switch (runmode)
                {
                    case RunMode.Install:
                        using (var installer = new TransactedInstaller())
                        {
                            installer.Installers.Add(new WorkPlanWebSyncServiceInstaller());
                            installer.Context = new InstallContext(null, new[] { installParams });
                            // TransactedInstaller rolls back the steps already completed if either
                            // child installer fails.
                            installer.Install(new Hashtable());
                        }
                        break;
                    case RunMode.Uninstall:
                        using (var installer = new TransactedInstaller())
                        {
                            installer.Installers.Add(new WorkPlanWebSyncServiceInstaller());
                            installer.Context = new InstallContext(null, new[] { installParams });
                            installer.Uninstall(null);
                        }
                        break;
                    case RunMode.EncryptPasswords:
                        var configSource = new ServiceConfigurationSource();
                        var config = configSource.Load();
                        config.SetPassword(config.GetPassword()); // Ensures password is encrypted before saving it to disk
                        configSource.Save(config);
                        break;
                }

                return;
            }

            if (Environment.UserInteractive)
            {
                var cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = cancellationTokenSource.Token;
                // The event starts signalled and nothing here resets it, so in console mode the
                // worker never blocks on it.
                var isRunningEvent = new ManualResetEvent(true);

                var serviceBootstrapper = new ServiceBootstrapper();
                // Cancel is passed as the exit callback, so if the worker task ends on its own the
                // token is cancelled; Wait blocks until the worker task finishes.
                serviceBootstrapper.Start(cancellationToken, isRunningEvent, () => cancellationTokenSource.Cancel()).Wait();
            }
            else
            {
                // Without an interactive session, the process hands control to the service control
                // manager.
                ServiceBase.Run(new WorkPlanWebSyncService());
            }
        }
    }
}
