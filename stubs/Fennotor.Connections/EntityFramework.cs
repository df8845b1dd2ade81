/*
 * Stand-in for the connection library's EF6 provider (see README.md, "Stand-ins"): EF's MySQL provider
 * (MySql.Data.Entity) run over the stand-in's own connections and commands.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using MySql.Data.Entity;
using MySql.Data.MySqlClient;

namespace Fennotor.Connections
{
    public class UniProviderFactory : DbProviderFactory
    {
        public const string InvariantName = "Fennotor.Connections";
        public static readonly UniProviderFactory Instance = new UniProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new UniConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new UniCommand(new MySqlCommand());
        }

        public override DbParameter CreateParameter()
        {
            return new MySqlParameter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new MySqlConnectionStringBuilder();
        }
    }

    public class UniProviderServices : DbProviderServices
    {
        private static readonly MySqlProviderServices MySql = new MySqlProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return CreateCommandDefinition(new UniCommand(MySql.CreateCommandDefinition(providerManifest, commandTree).CreateCommand()));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return MySql.GetProviderManifestToken(((UniConnection)connection).Inner);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return MySql.GetProviderManifest(manifestToken);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return MySql.DatabaseExists(((UniConnection)connection).Inner, commandTimeout, storeItemCollection);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            MySql.SetParameterValue(parameter, parameterType, value);
        }
    }

    public class UniDbConfiguration : DbConfiguration
    {
        public UniDbConfiguration()
        {
            SetProviderFactory(UniProviderFactory.InvariantName, UniProviderFactory.Instance);
            SetProviderServices(UniProviderFactory.InvariantName, new UniProviderServices());
            SetMigrationSqlGenerator(UniProviderFactory.InvariantName, () => new MySqlMigrationSqlGenerator());
            SetProviderFactory("MySql.Data.MySqlClient", MySqlClientFactory.Instance);
            SetProviderServices("MySql.Data.MySqlClient", new MySqlProviderServices());
        }
    }
}
