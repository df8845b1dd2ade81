using System.Data.Common;

namespace Fennotor.WorkPlan.WebSync.Data
{
    static class ConnectionFactoryExtensions
    {
        /// <summary>
        /// An open connection switched to the database behind the alias.
        /// </summary>
        public static DbConnection CreateForDatabase(this IConnectionFactory connectionFactory, string dbAlias)
        {
            DbConnection connection = connectionFactory.Create();
            connection.Open();
            connection.ChangeDatabase(connectionFactory.GetDbName(dbAlias));
            return connection;
        }
    }
}
