/*
 * Runs one sync pass as a console program. It reads settings from a JSON file in the common
 * application data folder, builds the API settings and the database connection factory, and
 * registers them in a SimpleInjector container. It then initializes sync data and blocks until a
 * single sync completes. Errors from that wait are printed.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Fennotor.Connections;
using Fennotor.Connections.Uni;
using Fennotor.WorkPlan.WebSync;
using Fennotor.WorkPlan.WebSync.Configuration;
using Fennotor.WorkPlan.WebSync.Configuration.Extensions;
using Fennotor.WorkPlan.WebSync.Data;
using SimpleInjector;

namespace WorkPlanWebSync
{
  internal class Program
  {
    private static readonly string ConfigFile =
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "Fennotor",
        "WorkPlanWebSync",
        "config.json");

    private static void Main(string[] args)
    {
      var source = new JsonFileConfigurationSource(ConfigFile);
      var manager = new ConfigurationManager(source);
      var config = manager.Config;

      var syncSettings = new SyncSettings
      {
        ApiUrl = config.ApiUrl,
        ApiKey = config.ApiKey
      };

      var connectionInfo = new UniConnectionInfo(config.DataSource, 4, config.ClientNo, config.ClientYear, 2)
      {
        UserId = config.UserId,
        Password = config.GetPassword()
      };

      var connectionFactory = new FennotorUniConnectionFactory(connectionInfo);

      // When the config flag is set, this accepts every server certificate for all
      // ServicePointManager-based HTTPS calls in the process.
      if (config.IgnoreInvalidServerCertificate)
      {
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
      }

      var container = new Container();
      container.RegisterSingleton<IFennotorConnectionFactory>(connectionFactory);
      container.RegisterSingleton<IConnectionFactory, ConnectionFactory>();
      container.RegisterSingleton(syncSettings);
      // The registrations above must precede the first GetInstance. Resolving here builds
      // ConnectionFactory with the registered IFennotorConnectionFactory.
      container.GetInstance<WebSyncDataInitializer>().InitializeWebSyncData();

      // Nothing cancels this source, so the sync runs until it finishes or fails.
      var cts = new CancellationTokenSource();
      var cancellationToken = new SyncCancellationToken(cts.Token);

      var syncManager = container.GetInstance<SyncManager>();
      var statusTracker = new SyncStatusTracker();

      try
      {
        syncManager.Sync(cancellationToken, statusTracker).Wait();
      }
      catch (AggregateException aggregateException)
      {
        foreach (var exception in aggregateException.InnerExceptions)
        {
          Console.WriteLine($"Transport error: {exception}");
        }
        // Keeps the console open so the printed errors can be read before exit.
        Console.ReadKey();
      }
    }
  }
}
