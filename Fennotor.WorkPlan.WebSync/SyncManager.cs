/*
 * Entry point for one sync pass. It registers the shared services as singletons in a
 * SimpleInjector container, then runs every type in SupportedSyncHandlerTypes through
 * SyncHandlerAsyncRunner. All handlers of the pass share the cancellation token and status tracker
 * passed to Sync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Factories;
using Fennotor.WorkPlan.WebSync.Services;
using SimpleInjector;

namespace Fennotor.WorkPlan.WebSync
{
    public class SyncManager
    {
        /// <summary>
        /// Found by reflection once per process: public, non-abstract classes in ISyncHandler's
        /// assembly whose names end in "SyncHandler". Abstract bases such as ChangeTableSyncHandler
        /// are left out.
        /// </summary>
        public static Type[] SupportedSyncHandlerTypes { get; } = typeof(ISyncHandler).Assembly.GetExportedTypes()
            .Where(t => t.IsClass && !t.IsAbstract)
            .Where(t => t.Name.EndsWith("SyncHandler")).ToArray();

        readonly IConnectionFactory connectionFactory;
        readonly SyncSettings syncSettings;

        public SyncManager(IConnectionFactory connectionFactory, SyncSettings syncSettings)
        {
            this.connectionFactory = connectionFactory;
            this.syncSettings = syncSettings;
        }

        public async Task Sync(ICancellationToken cancellationToken,
            ISyncStatusTracker syncStatusTracker)
        {
            // A new container is built on each call, so its singletons live only for this pass.
            var container = new Container();
            container.RegisterSingleton(connectionFactory);
            container.RegisterSingleton<IWebSyncContextFactory, WebSyncContextFactory>();
            container.RegisterSingleton<IWorkPlanDbContextFactory, WorkPlanDbContextFactory>();
            container.RegisterSingleton(syncSettings);
            container.RegisterSingleton(cancellationToken);
            container.RegisterSingleton<IWebSyncChangesService, WebSyncChangesService>();
            container.RegisterSingleton<IWebSyncClientService, WebSyncClientService>();
            container.RegisterSingleton<ISyncTrackerService, SyncTrackerService>();
            
            // Each handler type is taken from this container, which supplies its constructor
            // arguments.
            SyncHandlerAsyncRunner runner = new SyncHandlerAsyncRunner(t => (ISyncHandler)container.GetInstance(t), syncStatusTracker);
            await runner.RunHandlers(SupportedSyncHandlerTypes);
        }
    }
}
