/*
 * Reads one work plan row with its approval state for the change-table sync, and limits which
 * changes are taken through WhereConditions. GetRecord maps the row and its optional Approval row
 * onto WorkAssignmentApiModel by column name.
 */
using System.Linq;
using Dapper;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Services;
using Fennotor.WorkPlan.Web.Sync.ApiModels;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    [DependsOn(typeof(WorkPlanSyncHandler))]
    public class WorkAssignmentSyncHandler : ChangeTableSyncHandler<WorkAssignmentApiModel>
    {
        /// <summary>
        /// The left join keeps rows that have no Approval row; their approval columns come back
        /// NULL. NULLIF also turns a ConfirmedByUserId of 0 into NULL.
        /// </summary>
        private const string WorkAssignmentSql = @"
SELECT wpr.Id AS RowId,
    wpr.WorkPlanRef,
    wpr.Status,
    wpr.IsFinalized,
    wpr.Date,
    wpr.Amount,
    wpr.FromTime,
    wpr.ToTime,
    wpr.Description,
    a.IsConfirmed,
    a.ConfirmationDate AS ConfirmationDateTime,
    NULLIF(a.ConfirmedByUserId,0) AS ConfirmedByUserId,
    a.IsApproved,
    a.EmployeeApprovalStatus,
    a.CompanyApprovalStatus
FROM t.[WorkPlan].[Rows] AS wpr
LEFT OUTER JOIN t.[WorkPlan].[Approval] AS a ON a.RowId = wpr.Id
WHERE wpr.Id = @Id;
";
        private readonly IConnectionFactory connectionFactory;

        public WorkAssignmentSyncHandler(
            IConnectionFactory connectionFactory,
            ICancellationToken cancellationToken,
            IWebSyncChangesService webSyncChangesService,
            IWebSyncClientService webSyncClientService)
            :base(connectionFactory, cancellationToken, webSyncChangesService, webSyncClientService)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Each string is an SQL condition on the change row aliased c. The row's Date must lie
        /// within two months either side of now, inclusive. For example, a row dated three months
        /// back is left out, while one dated a month ahead is taken. When no row or no Date is
        /// found, ISNULL substitutes GETDATE(), which always passes.
        /// </summary>
        public override string[] WhereConditions
        {
            get { return new[] { "ISNULL((SELECT wpr.Date FROM t.WorkPlan.Rows AS wpr WHERE wpr.Id = c.AffectedId), GETDATE()) BETWEEN DATEADD(MONTH, -2, GETDATE()) AND DATEADD(MONTH, 2, GETDATE())" }; }
        }

        protected override WorkAssignmentApiModel GetRecord(int id)
        {
            using (var connection = this.connectionFactory.Create())
            {
                connection.Open();
                return connection.Query<WorkAssignmentApiModel>(WorkAssignmentSql, new { Id = id }).SingleOrDefault();
            }
        }

        public override string TableName { get; } = "t.WorkPlan.Rows";
        public override string LogRegisterName { get; } = "workassignments";
    }
}
