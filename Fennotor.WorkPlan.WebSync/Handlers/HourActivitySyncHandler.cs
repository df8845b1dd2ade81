/*
 * Reads one hour activity for the change-table sync. GetRecord opens a new connection from the
 * factory, runs HourActivitySql with the given id, and Dapper maps the aliased columns onto
 * HourActivityApiModel. TableName and LogRegisterName give the base its table and log register.
 */
using System.Linq;
using Dapper;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Services;
using Fennotor.WorkPlan.Web.Sync.ApiModels;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    public class HourActivitySyncHandler : ChangeTableSyncHandler<HourActivityApiModel>
    {
        /// <summary>
        /// The query has no join, so a missing ActivityID is the only way to get no row.
        /// WorkPlanWeb_IsVisible is read into IsVisible.
        /// </summary>
        private const string HourActivitySql = @"
SELECT a.ActivityID AS No,
    a.ActivityName AS Name,
    a.WorkPlanWeb_IsVisible AS IsVisible
FROM t..Activities AS a
WHERE a.ActivityID = @Id;
";

        private readonly IConnectionFactory connectionFactory;

        public HourActivitySyncHandler(
            IConnectionFactory connectionFactory,
            ICancellationToken cancellationToken,
            IWebSyncChangesService webSyncChangesService,
            IWebSyncClientService webSyncClientService)
            :base(connectionFactory, cancellationToken, webSyncChangesService, webSyncClientService)
        {
            this.connectionFactory = connectionFactory;
        }

        protected override HourActivityApiModel GetRecord(int id)
        {
            using (var connection = this.connectionFactory.Create())
            {
                connection.Open();
                // SingleOrDefault returns the default when no row matches and throws when more
                // than one row matches.
                return connection.Query<HourActivityApiModel>(HourActivitySql, new { Id = id }).SingleOrDefault();
            }
        }

        public override string TableName { get; } = "t..Activities";
        public override string LogRegisterName { get; } = "houractivities";
    }
}
