/*
 * Adapts the IFennotorConnectionFactory it is given to the IConnectionFactory interface, passing
 * connection creation straight through and resolving database aliases through the wrapped
 * factory's DbAliases lookup.
 */
using System.Data.Common;
using Fennotor.Connections;
using Fennotor.WorkPlan.WebSync.Data;

namespace WorkPlanWebSyncService
{
    public class ConnectionFactory : IConnectionFactory
    {
        private readonly IFennotorConnectionFactory _connectionFactory;

        public ConnectionFactory(IFennotorConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public string GetDbName(string dbAlias)
        {
            return _connectionFactory.DbAliases[dbAlias];
        }

        public DbConnection Create()
        {
            return _connectionFactory.CreateConnection();
        }
    }
}
