/*
 * Reads and updates one table's change log, [WorkPlanWebSync].[schema_table_Changes], in that
 * table's database. GetChangedIds first marks repeated pending changes -4, then returns changes
 * with status 0 or -1, or -2 held for more than ten minutes. GetLock claims one change by setting
 * it to -2. The ChangeLock it returns writes 1, -1 or -3 with its text when disposed. Every call
 * opens a new connection and switches to the table's database.
 */
using System;
using System.Data.Common;
using System.Linq;
using Dapper;
using Fennotor.WorkPlan.WebSync.Data;

namespace Fennotor.WorkPlan.WebSync.Services
{
    public class Change
    {
        public int Id { get; set; }
        /// <summary>
        /// ID of the changed row in the source table; Id is the change-log row's own key.
        /// </summary>
        public int AffectedId { get; set; }
        public string ChangeType { get; set; }
    }

    public class WebSyncChangesTableManager : IWebSyncChangesTableManager
    {
        const string SyncChangesSchema = "WorkPlanWebSync";

        readonly IConnectionFactory connectionFactory;
        readonly string[] _whereConditions;
        private readonly string database;
        private readonly string schema;
        private readonly string syncChangesTable;
        private readonly string table;
        private readonly IWebSyncContextFactory webSyncContextFactory;

        public WebSyncChangesTableManager(IConnectionFactory connectionFactory, IWebSyncContextFactory webSyncContextFactory, string table, 
            string[] whereConditions)
        {
            this.connectionFactory = connectionFactory;
            this.webSyncContextFactory = webSyncContextFactory;
            _whereConditions = whereConditions;
            // Example: "Db.[dbo].Orders" gives database Db, schema dbo and table Orders, with the
            // brackets trimmed.
            string[] parts = table.Split('.');
            database = parts[0].Trim('[', ']');
            schema = parts[1].Trim('[', ']');
            this.table = parts[2].Trim('[', ']');
            // "Db..Orders" leaves the middle part empty, so the schema falls back to dbo.
            if (string.IsNullOrEmpty(schema))
            {
                schema = "dbo";
            }

            // For example, dbo and Orders give dbo_Orders_Changes.
            syncChangesTable = schema + "_" + this.table + "_Changes";
        }

        /// <summary>
        /// Get changed ids, and mark duplicate changes.
        /// </summary>
        public Change[] GetChangedIds()
        {
            // Union also drops any repeated conditions.
            var whereConditions = new[]
            {
                "(c.SyncStatus IN (0,-1) OR (c.SyncStatus = -2 AND DATEDIFF(minute, c.SyncDate, GETUTCDATE()) > 10))"
            }.Union(_whereConditions).ToArray();

            // Among status-0 rows with the same ChangeType and AffectedId, every row but the
            // lowest Id becomes -4. For example, updates 5, 8 and 9 for row 42 leave only 5
            // pending. Both statements run in one batch, so the select already sees these marks.
            string sql =
$@"
-- Mark all duplicate changes to avoid doing unnecessary work
UPDATE c
SET SyncStatus = -4
FROM [{SyncChangesSchema}].[{syncChangesTable}] AS c
INNER JOIN (
	SELECT c1.Id, c1.ChangeType, c1.AffectedId, ROW_NUMBER() OVER (PARTITION BY c1.ChangeType, c1.AffectedId ORDER BY c1.Id) AS RowNumber
	FROM [{SyncChangesSchema}].[{syncChangesTable}] AS c1
	WHERE c1.SyncStatus = 0
) AS c1 ON c1.Id = c.Id AND c1.RowNumber > 1
WHERE c.SyncStatus = 0;

SELECT c.Id, c.AffectedId, c.ChangeType
FROM [{SyncChangesSchema}].[{syncChangesTable}] AS c
WHERE {string.Join(" AND ", whereConditions)};
";
            using (DbConnection db = connectionFactory.Create())
            {
                db.Open();
                db.ChangeDatabase(database);
                return db.Query<Change>(sql).ToArray();
            }
        }

        public IChangeLock GetLock(int changeId)
        {
            using (DbConnection db = connectionFactory.Create())
            {
                db.Open();
                db.ChangeDatabase(database);

                // This conditional update acts as the lock. It succeeds unless the row is already
                // -2 and was stamped within the last ten minutes, so a lock older than that can be
                // taken over.
                int updated = db.Execute($@"UPDATE [WorkPlanWebSync].[{syncChangesTable}] SET SyncStatus = -2, SyncDate = GETUTCDATE() WHERE Id = @Id AND (SyncStatus <> -2 OR DATEDIFF(minute, SyncDate, GETUTCDATE()) > 10);", new { Id = changeId });
                if (updated == 0)
                {
                    return null;
                }
            }

            // The lock keeps only the change ID and writes the status on its own connection when
            // disposed.
            return new ChangeLock((status, statusText) => SetChangeStatus(changeId, status, statusText));
        }

        private void SetChangeStatus(int id, short status, string statusText)
        {
            using (DbConnection db = connectionFactory.Create())
            {
                db.Open();
                db.ChangeDatabase(database);

                // A null text is stored as an empty string.
                db.Execute($@"UPDATE [WorkPlanWebSync].[{syncChangesTable}] SET SyncStatus = @Status, SyncStatusText = @StatusText, SyncDate = GETUTCDATE() WHERE Id = @Id;", new { Id = id, Status = status, StatusText = statusText ?? string.Empty });
            }
        }

        private class ChangeLock : IChangeLock
        {
            private readonly Action<short, string> releaseAction;
            /// <summary>
            /// The default of -1 means a lock disposed without Complete, Fail or Invalid is stored
            /// as failed, and the next GetChangedIds picks it up again.
            /// </summary>
            private short status = -1;
            private string statusText = string.Empty;

            public ChangeLock(Action<short, string> releaseAction)
            {
                this.releaseAction = releaseAction;
            }

            public void Dispose()
            {
                releaseAction(status, statusText);
            }

            public void Complete()
            {
                // Complete keeps any text set earlier; Fail and Invalid replace it.
                status = 1;
            }

            public void Fail(string statusText)
            {
                status = -1;
                this.statusText = statusText;
            }

            public void Invalid(string statusText)
            {
                status = -3;
                this.statusText = statusText;
            }
        }
    }
}
