/*
 * Runs the sync loop. It reads configuration once, builds connection and API settings into a
 * container, and initialises web-sync data. It then calls SyncManager.Sync repeatedly until
 * cancellation, waiting on the running event before each pass so that resetting the event pauses
 * the loop. After every attempt it waits for the retry interval, which grows after failures and
 * resets after a success. Ten failures that involve a non-transport error without a success in
 * between end the loop.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Fennotor.Connections;
using Fennotor.Connections.Uni;
using Fennotor.WorkPlan.WebSync;
using Fennotor.WorkPlan.WebSync.Configuration;
using Fennotor.WorkPlan.WebSync.Configuration.Extensions;
using Fennotor.WorkPlan.WebSync.Data;
using SimpleInjector;

namespace WorkPlanWebSyncService
{
    public class SyncWorker
    {
        /// <summary>
        /// Intervals are in seconds, because the wait loop below sleeps one second per unit and
        /// checks for cancellation each time.
        /// </summary>
        private const int RetryInterval = 5;
        private const double RetryIntervalIncreaseFactor = 1.5;
        private const int MaxRetryInterval = 600;
        private const int MaxNonTransportRetries = 10;

        private readonly IConfigurationSource _configurationSource;

        public SyncWorker(IConfigurationSource configurationSource)
        {
            _configurationSource = configurationSource;
        }

        public void Run(CancellationToken cancellationToken, ManualResetEvent isRunningEvent, ISyncStatusTracker syncStatusTracker)
        {
            var syncCancellationToken = new SyncCancellationToken(cancellationToken);

            var config = new ConfigurationManager(_configurationSource).Config;

            if (config.IgnoreInvalidServerCertificate)
            {
                // ServicePointManager's callback is process-wide, so it affects every HTTPS
                // request the process makes, not only sync calls.
                ServicePointManager.ServerCertificateValidationCallback = delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) { return true; };
            }
            
            var syncSettings = new SyncSettings
            {
                ApiUrl = config.ApiUrl,
                ApiKey = config.ApiKey
            };

            var uniConnectionInfo = new UniConnectionInfo(config.DataSource, odbcDriverIndex: 4, clientNo: config.ClientNo, clientYear: config.ClientYear, encoding: 2)
            {
                UserId = config.UserId,
                Password = config.GetPassword()
            };
            var connectionFactory = new FennotorUniConnectionFactory(uniConnectionInfo);

            var container = new Container();
            container.RegisterSingleton<IFennotorConnectionFactory>(connectionFactory);

            container.RegisterSingleton<IConnectionFactory, ConnectionFactory>();
            container.RegisterSingleton(syncSettings);

            var webSyncDataInitializer = container.GetInstance<WebSyncDataInitializer>();
            // This runs once before the loop; an exception here escapes Run and faults the worker
            // task, which triggers the bootstrapper's exit callback.
            webSyncDataInitializer.InitializeWebSyncData();

            var syncManager = container.GetInstance<SyncManager>();

            var retryInterval = RetryInterval;
            var nonTransportRetryCount = 0;

            while (!syncCancellationToken.IsCancellationRequested)
            {
                // This blocks while the event is reset; cancellation is checked again afterwards
                // because it may have arrived during the wait.
                isRunningEvent.WaitOne();

                if (syncCancellationToken.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    syncManager.Sync(syncCancellationToken, syncStatusTracker).Wait();

                    // A success resets both the backoff and the failure count.
                    retryInterval = RetryInterval;
                    nonTransportRetryCount = 0;
                }
                catch (AggregateException exception)
                {
                    // A failure counts toward the limit if any inner exception is not a transport
                    // error; failures made only of transport errors retry without limit.
                    if (exception.InnerExceptions.Any(ex => !(ex is Fennotor.WorkPlan.WebSync.Exceptions.TransportErrorException)))
                    {
                        nonTransportRetryCount++;
                        if (nonTransportRetryCount >= MaxNonTransportRetries)
                        {
                            // Reaching the limit makes Run return normally, so the task completes
                            // without cancellation and the exit callback fires.
                            break;
                        }
                    }

                    // Starting from 5, repeated failures give 7, 10, 15, 22, 33 and so on, since
                    // each product is truncated, capped at 600 seconds; even the first failure
                    // waits the increased interval.
                    retryInterval = Math.Min(MaxRetryInterval, (int) (retryInterval*RetryIntervalIncreaseFactor));
                }

                // The wait also follows a success, so syncs run at most about every five seconds;
                // breaking out ends only this wait, and the outer condition then ends the loop.
                for (var i = 0; i < retryInterval; i++)
                {
                    if (syncCancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    Thread.Sleep(1000);
                }
            }
        }
    }
}
