/*
 * Reads one customer for the change-table sync. GetRecord opens a new connection from the factory,
 * runs DebitorSql with the given id, and Dapper maps the No and Name aliases onto
 * CustomerApiModel. TableName and LogRegisterName give the ChangeTableSyncHandler base its table
 * and log register.
 */
using System.Linq;
using Dapper;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Services;
using Fennotor.WorkPlan.Web.Sync.ApiModels;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    public class CustomerSyncHandler : ChangeTableSyncHandler<CustomerApiModel>
    {
        /// <summary>
        /// This is an inner join, so a DEBITOR row whose NameID has no c_Name row returns nothing
        /// and GetRecord gives the default.
        /// </summary>
        private const string DebitorSql = @"
SELECT deb.Kontonr AS No, cne.Name AS Name
FROM c..DEBITOR AS deb
INNER JOIN c..c_Name AS cne ON cne.ID = deb.NameID
WHERE deb.Kontonr = @Id;
";

        private readonly IConnectionFactory connectionFactory;

        public CustomerSyncHandler(
            IConnectionFactory connectionFactory,
            ICancellationToken cancellationToken,
            IWebSyncChangesService webSyncChangesService,
            IWebSyncClientService webSyncClientService)
            :base(connectionFactory, cancellationToken, webSyncChangesService, webSyncClientService)
        {
            this.connectionFactory = connectionFactory;
        }

        protected override CustomerApiModel GetRecord(int id)
        {
            using (var connection = this.connectionFactory.Create())
            {
                connection.Open();
                // SingleOrDefault returns the default when no row matches and throws when more
                // than one row matches.
                return connection.Query<CustomerApiModel>(DebitorSql, new { Id = id }).SingleOrDefault();
            }
        }

        public override string TableName { get; } = "c..DEBITOR";
        public override string LogRegisterName { get; } = "customers";
    }
}
