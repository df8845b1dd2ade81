/*
 * Reads one work plan for the change-table sync and checks its references before handing it on.
 * ProcessChange passes each reference through ZeroBeGone. It then asks the database in one query
 * whether the employee, order, hour activity and customer exist, and returns an Invalid result
 * that lists every missing one. Only a record with all four references valid reaches
 * base.ProcessChange.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Extensions;
using Fennotor.WorkPlan.WebSync.Services;
using Fennotor.WorkPlan.Web.Sync.ApiModels;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    /// <summary>
    /// The four handlers named here sync the tables that ProcessChange checks references against:
    /// tl_Employee, ORDRE, Activities and DEBITOR.
    /// </summary>
    [DependsOn(typeof(OrderSyncHandler))]
    [DependsOn(typeof(EmployeeSyncHandler))]
    [DependsOn(typeof(CustomerSyncHandler))]
    [DependsOn(typeof(HourActivitySyncHandler))]
    public class WorkPlanSyncHandler : ChangeTableSyncHandler<WorkPlanApiModel>
    {
        /// <summary>
        /// NULLIF already maps a CustomerRef of 0 to NULL in SQL. The other references are read as
        /// stored.
        /// </summary>
        private const string WorkPlanSql = @"
SELECT Id,
    Type,
    StartDate,
    EndDate,
    AdmUserRef,
    LastEdit,
    Description,
    OrderRef,
    EmployeeRef,
    NULLIF(CustomerRef, 0) AS CustomerRef,
    HourActivityRef,
    Dim1,
    Dim2,
    Dim3,
    Dim4,
    Dim5,
    Dim6,
    Dim7,
    Dim8,
    Dim9,
    Dim10,
    Reference
FROM t.[WorkPlan].[WorkPlans] AS wp
WHERE wp.Id = @Id;";
        private readonly IConnectionFactory connectionFactory;


        public WorkPlanSyncHandler(
            IConnectionFactory connectionFactory,
            ICancellationToken cancellationToken,
            IWebSyncChangesService webSyncChangesService,
            IWebSyncClientService webSyncClientService)
            :base(connectionFactory, cancellationToken, webSyncChangesService, webSyncClientService)
        {
            this.connectionFactory = connectionFactory;
        }

        protected override WorkPlanApiModel GetRecord(int id)
        {
            using (var connection = this.connectionFactory.Create())
            {
                connection.Open();
                return connection.Query<WorkPlanApiModel>(WorkPlanSql, new { Id = id }).SingleOrDefault();
            }
        }

        protected override ChangeResult ProcessChange(WorkPlanApiModel record, IWebSyncClient<WorkPlanApiModel> webSyncClient)
        {
            // Make sure we don't ever send zeroes for NULLs.
            record.CustomerRef = record.CustomerRef.ZeroBeGone();
            record.EmployeeRef = record.EmployeeRef.ZeroBeGone();
            record.HourActivityRef = record.HourActivityRef.ZeroBeGone();
            record.OrderRef = record.OrderRef.ZeroBeGone();

            // Validate the change
            const string checkQuery = @"
SELECT
    (SELECT 1 WHERE ISNULL(@EmployeeRef, 0) = 0 OR EXISTS(SELECT * FROM c..tl_Employee WHERE EmployeeNumber = @EmployeeRef)) AS EmployeeValid,
    (SELECT 1 WHERE ISNULL(@OrderRef, 0) = 0 OR EXISTS(SELECT * FROM c..ORDRE WHERE Ordrenr = @OrderRef)) AS OrderValid,
    (SELECT 1 WHERE ISNULL(@HourActivityRef, 0) = 0 OR EXISTS(SELECT * FROM t..Activities WHERE ActivityID = @HourActivityRef)) AS HourActivityValid,
    (SELECT 1 WHERE ISNULL(@CustomerRef, 0) = 0 OR EXISTS(SELECT * FROM c..DEBITOR WHERE Kontonr = @CustomerRef)) AS CustomerValid
";
            // Each column is 1 when its reference is null or zero, or when it names an existing
            // row. Otherwise the inner SELECT 1 WHERE returns no row, the column is NULL, and the
            // matching CheckResults flag stays false.
            CheckResults check;
            using (var connection = this.connectionFactory.Create())
            {
                connection.Open();
                // The outer SELECT has no FROM, so it always returns exactly one row and Single
                // does not throw on row count.
                check = connection.Query<CheckResults>(checkQuery, new { record.EmployeeRef, record.OrderRef, record.HourActivityRef, record.CustomerRef }).Single();
            }

            // Every failed check adds an entry, so all missing references are reported together
            // rather than only the first.
            var missingRefs = new List<string>();

            if (!check.EmployeeValid)
            {
                missingRefs.Add(string.Format("Invalid employee: {0}", record.EmployeeRef));
            }
            if (!check.OrderValid)
            {
                missingRefs.Add(string.Format("Invalid order: {0}", record.OrderRef));
            }
            if (!check.HourActivityValid)
            {
                missingRefs.Add(string.Format("Invalid houractivity: {0}", record.HourActivityRef));
            }
            if (!check.CustomerValid)
            {
                missingRefs.Add(string.Format("Invalid customer: {0}", record.CustomerRef));
            }

            if (missingRefs.Any())
            {
                // Example: EmployeeRef 17 has no tl_Employee row and the rest are valid, so
                // StatusText is "Invalid employee: 17". Two failures would be joined with ", ". In
                // either case base.ProcessChange is not called for this record.
                return new ChangeResult
                {
                    Status = ChangeStatus.Invalid,
                    StatusText = string.Join(", ", missingRefs),
                };
            }

            return base.ProcessChange(record, webSyncClient);
        }

        public override string TableName { get; } = "t.WorkPlan.WorkPlans";
        public override string LogRegisterName { get; } = "workplans";

        /// <summary>
        /// Dapper maps the four columns of the check query onto these flags by name.
        /// </summary>
        public class CheckResults
        {
            public bool EmployeeValid { get; set; }
            public bool OrderValid { get; set; }
            public bool HourActivityValid { get; set; }
            public bool CustomerValid { get; set; }
        }
    }
}
