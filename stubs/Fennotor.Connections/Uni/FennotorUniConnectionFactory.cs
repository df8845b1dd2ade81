/*
 * Stand-in for the connection library's ERP connection factory (see README.md, "Stand-ins"). Each
 * alias is one MariaDB database named from the client number (and the year for y), as the stand-in
 * databases' script in stubs/db creates them.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using MySql.Data.MySqlClient;

namespace Fennotor.Connections.Uni
{
    public class FennotorUniConnectionFactory : IFennotorConnectionFactory
    {
        private readonly string connectionString;

        static FennotorUniConnectionFactory()
        {
            // The project's EF contexts run over these connections.
            DbConfiguration.SetConfiguration(new UniDbConfiguration());
        }

        public FennotorUniConnectionFactory(UniConnectionInfo connectionInfo)
        {
            string[] server = connectionInfo.DataSource.Split(',');
            var builder = new MySqlConnectionStringBuilder
            {
                Server = server[0],
                UserID = connectionInfo.UserId,
                Password = connectionInfo.Password,
                PersistSecurityInfo = true,
                CharacterSet = "utf8mb4"
            };
            if (server.Length > 1)
            {
                builder.Port = uint.Parse(server[1]);
            }

            connectionString = builder.ConnectionString;
            DbAliases = new Dictionary<string, string>
            {
                { "c", $"fennotor_c_{connectionInfo.ClientNo}" },
                { "t", $"fennotor_t_{connectionInfo.ClientNo}" },
                { "y", $"fennotor_y_{connectionInfo.ClientNo}_{connectionInfo.ClientYear}" }
            };
        }

        public IReadOnlyDictionary<string, string> DbAliases { get; }

        public DbConnection CreateConnection()
        {
            return new UniConnection(connectionString, DbAliases);
        }
    }
}
