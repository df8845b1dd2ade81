using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations;
using System.Linq;

namespace Fennotor.WorkPlan.WebSync.Data
{
    public class WebSyncDataInitializer
    {
        readonly IConnectionFactory connectionFactory;

        public WebSyncDataInitializer(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Applies the sync's migrations to the work-plan database.
        /// </summary>
        public void InitializeWebSyncData()
        {
            using (DbConnection connection = connectionFactory.CreateForDatabase("t"))
            {
                var providerName = DbConfiguration.DependencyResolver
                    .GetService<IProviderInvariantName>(DbProviderServices.GetProviderFactory(connection)).Name;
                var configuration = new Migrations.Configuration
                {
                    TargetDatabase = new DbConnectionInfo(connection.ConnectionString, providerName)
                };
                var migrator = new DbMigrator(configuration);
                // With a target, Update applies the pending migrations without comparing the model against
                // the last migration's, which another provider's facets would fail.
                migrator.Update(migrator.GetLocalMigrations().Last());
            }
        }
    }
}
