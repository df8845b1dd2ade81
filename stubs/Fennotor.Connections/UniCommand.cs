/*
 * Stand-in for the connection library's ERP command (see README.md, "Stand-ins"): a MySql.Data command
 * that, before it runs, turns the T-SQL forms of the project's statements and what EF's MySQL generator
 * emits for the project's model into what MariaDB runs. SQL Server schemas are dropped: each alias is
 * one MariaDB database holding all its tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Fennotor.Connections
{
    public class UniCommand : DbCommand, ICloneable
    {
        private static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "GETUTCDATE", "UTC_TIMESTAMP" },
            { "GETDATE", "NOW" },
            { "ISNULL", "IFNULL" },
            { "DATEADD", "TIMESTAMPADD" },
            { "DATEDIFF", "TIMESTAMPDIFF" }
        };

        private readonly DbCommand inner;
        private UniConnection connection;
        private UniTransaction transaction;

        public UniCommand(DbCommand inner)
        {
            this.inner = inner;
            CommandText = inner.CommandText;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get => inner.DesignTimeVisible; set => inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (UniConnection)value;
                if (connection != null)
                {
                    inner.Connection = connection.Inner;
                }
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = (UniTransaction)value;
                inner.Transaction = transaction?.Inner;
            }
        }

        public static string ToMariaDb(string sql, IReadOnlyDictionary<string, string> dbAliases)
        {
            // alias..table and alias.schema.table
            sql = Regex.Replace(sql, @"\b([cty])\.(?:\[?\w+\]?)?\.\[?(\w+)\]?",
                m => dbAliases.TryGetValue(m.Groups[1].Value, out var db) ? $"`{db}`.`{m.Groups[2].Value}`" : m.Value);
            sql = Regex.Replace(sql, @"\[((?:[^\]]|\]\])+)\]", m => "`" + m.Groups[1].Value.Replace("]]", "]").Replace("`", "``") + "`");
            // `schema`.`table` and EF's `schema.table`
            sql = Regex.Replace(sql, @"`(?:dbo|WorkPlan|WorkPlanWebSync)(`?)\.", m => m.Groups[1].Value == "" ? "`" : "");
            sql = Regex.Replace(sql, @"\b(\w+)\(", m => Functions.TryGetValue(m.Groups[1].Value, out var name) ? name + "(" : m.Value);
            sql = Regex.Replace(sql, @"\bUPDATE\s+\w+\s+SET\s+([^;]+?)\s+FROM\s+([^;]+)\s+WHERE\s+([^;]+)", "UPDATE $2 SET $1 WHERE $3", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bdatetime2(\(\d\))?", "datetime(6)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bnvarchar\b", "varchar", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\s+using HASH\b", "", RegexOptions.IgnoreCase);
        }

        private DbCommand Prepared()
        {
            inner.CommandText = ToMariaDb(CommandText, connection.DbAliases);
            return inner;
        }

        public override int ExecuteNonQuery()
        {
            return Prepared().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Prepared().ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Prepared().ExecuteReader(behavior);
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        public object Clone()
        {
            return new UniCommand((DbCommand)((ICloneable)inner).Clone()) { CommandText = CommandText, Connection = connection, Transaction = transaction };
        }
    }
}
