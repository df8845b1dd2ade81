/*
 * Reads one employee for the change-table sync. GetRecord opens a new connection from the factory,
 * runs EmployeeSql with the given number, and Dapper maps the No and Name aliases onto
 * EmployeeApiModel. TableName and LogRegisterName give the ChangeTableSyncHandler base its table
 * and log register.
 */
using System.Linq;
using Dapper;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Services;
using Fennotor.WorkPlan.Web.Sync.ApiModels;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    public class EmployeeSyncHandler : ChangeTableSyncHandler<EmployeeApiModel>
    {
        /// <summary>
        /// Only the inner join to c_Name can drop an employee. The left join to LN_EmployeeDetails
        /// keeps the row and adds no selected column.
        /// </summary>
        private const string EmployeeSql = @"
SELECT tle.EmployeeNumber AS No, cne.Name AS Name
FROM c..tl_Employee AS tle
INNER JOIN c..c_Name AS cne ON cne.ID = tle.NameID
LEFT OUTER JOIN y..LN_EmployeeDetails AS ed ON ed.EmpNo = tle.EmployeeNumber
WHERE tle.EmployeeNumber = @Id;
";

        private readonly IConnectionFactory connectionFactory;

        public EmployeeSyncHandler(
            IConnectionFactory connectionFactory,
            ICancellationToken cancellationToken,
            IWebSyncChangesService webSyncChangesService,
            IWebSyncClientService webSyncClientService)
            :base(connectionFactory, cancellationToken, webSyncChangesService, webSyncClientService)
        {
            this.connectionFactory = connectionFactory;
        }

        protected override EmployeeApiModel GetRecord(int id)
        {
            using (var connection = this.connectionFactory.Create())
            {
                connection.Open();
                // SingleOrDefault returns the default when no row matches and throws when more
                // than one row matches.
                return connection.Query<EmployeeApiModel>(EmployeeSql, new { Id = id }).SingleOrDefault();
            }
        }

        public override string TableName { get; } = "c..tl_Employee";
        public override string LogRegisterName { get; } = "employees";
    }
}
