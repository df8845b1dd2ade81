/*
 * Builds a dependency container with the configuration source and a status tracker, resolves a
 * SyncWorker, and runs its loop on a separate task. It returns a task that completes when that
 * loop ends, and it arranges for the caller's callback to run if the loop stops without
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Fennotor.WorkPlan.WebSync;
using Fennotor.WorkPlan.WebSync.Configuration;
using SimpleInjector;

namespace WorkPlanWebSyncService
{
    public class ServiceBootstrapper
    {
        public Task Start(CancellationToken cancellationToken, ManualResetEvent isRunningEvent, Action unexpectedTaskExitAction)
        {
            var syncStatusTracker = new SyncStatusTracker();

            var container = new Container();
            container.RegisterSingleton<IConfigurationSource>(new ServiceConfigurationSource());
            container.RegisterSingleton(syncStatusTracker);

            // SyncWorker receives the registered IConfigurationSource through its constructor.
            var syncWorker = container.GetInstance<SyncWorker>();

            var syncTask = Task.Factory.StartNew(() =>
            {
                syncWorker.Run(cancellationToken, isRunningEvent, syncStatusTracker);
            }, cancellationToken);

            // The callback runs when the worker task finishes without being cancelled, whether it
            // returned or threw; because the continuation takes the same token, cancelling the
            // token also cancels the continuation.
            syncTask.ContinueWith(task => { unexpectedTaskExitAction(); }, cancellationToken,
                TaskContinuationOptions.NotOnCanceled, TaskScheduler.Current);

            return Task.WhenAll(syncTask);
        }
    }
}
