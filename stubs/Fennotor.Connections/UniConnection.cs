/*
 * Stand-in for the connection library's ERP connection (see README.md, "Stand-ins"): a MySql.Data
 * connection to the local MariaDB, whose commands turn the project's T-SQL into MariaDB's dialect.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Fennotor.Connections
{
    public class UniConnection : DbConnection
    {
        private static readonly IReadOnlyDictionary<string, string> NoAliases = new Dictionary<string, string>();

        /// <summary>
        /// For EF, which sets the connection string of the target database itself.
        /// </summary>
        public UniConnection() : this(null, NoAliases)
        {
        }

        public UniConnection(string connectionString, IReadOnlyDictionary<string, string> dbAliases)
        {
            Inner = new MySqlConnection(connectionString);
            Inner.StateChange += (sender, e) => OnStateChange(e);
            DbAliases = dbAliases;
        }

        internal MySqlConnection Inner { get; }
        internal IReadOnlyDictionary<string, string> DbAliases { get; }

        /// <summary>
        /// Names the current database, so a connection made from it reaches the same one.
        /// </summary>
        public override string ConnectionString
        {
            get { return new MySqlConnectionStringBuilder(Inner.ConnectionString) { Database = Inner.Database }.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        protected override DbProviderFactory DbProviderFactory => UniProviderFactory.Instance;

        public override void Open()
        {
            Inner.Open();
            // MySql.Data 6.9 does not know the name MariaDB gives utf8 result columns.
            new MySqlCommand("SET character_set_results = utf8mb4", Inner).ExecuteNonQuery();
        }

        public override void Close()
        {
            Inner.Close();
        }

        /// <summary>
        /// Takes a database alias (c, t, y) or a real database name.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(DbAliases.TryGetValue(databaseName, out var name) ? name : databaseName);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new UniCommand(Inner.CreateCommand()) { Connection = this };
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // MySql.Data 6.9 sends broken SQL for an unspecified isolation level.
            return new UniTransaction(this, isolationLevel == IsolationLevel.Unspecified ? Inner.BeginTransaction() : Inner.BeginTransaction(isolationLevel));
        }

        public override void EnlistTransaction(System.Transactions.Transaction transaction)
        {
            Inner.EnlistTransaction(transaction);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class UniTransaction : DbTransaction
    {
        private readonly UniConnection connection;

        public UniTransaction(UniConnection connection, MySqlTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        internal MySqlTransaction Inner { get; }
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => connection;

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }

        /// <summary>
        /// Rolls back what is not committed, as EF expects of a transaction it disposes after a failed save.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
