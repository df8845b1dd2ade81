/*
 * Reads one order for the change-table sync. GetRecord opens a new connection from the factory,
 * runs OrderSql with the order number, and Dapper maps the aliases onto OrderApiModel. TableName
 * and LogRegisterName give the base its table and log register.
 */
using System.Linq;
using Dapper;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Services;
using Fennotor.WorkPlan.Web.Sync.ApiModels;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    public class OrderSyncHandler : ChangeTableSyncHandler<OrderApiModel>
    {
        /// <summary>
        /// The aliases must match OrderApiModel property names: Ordrenr maps to No, Kommentarer to
        /// Description, and Kundenavn to CustomerName.
        /// </summary>
        private const string OrderSql = @"
SELECT o.Ordrenr AS No,
    o.Kommentarer AS Description,
    o.Kundenavn AS CustomerName
FROM c..ORDRE AS o
WHERE o.Ordrenr = @Id;
";

        private readonly IConnectionFactory connectionFactory;

        public OrderSyncHandler(
            IConnectionFactory connectionFactory,
            ICancellationToken cancellationToken,
            IWebSyncChangesService webSyncChangesService,
            IWebSyncClientService webSyncClientService)
            : base(connectionFactory, cancellationToken, webSyncChangesService, webSyncClientService)
        {
            this.connectionFactory = connectionFactory;
        }

        protected override OrderApiModel GetRecord(int id)
        {
            using (var connection = this.connectionFactory.Create())
            {
                connection.Open();
                // SingleOrDefault returns the default when no row matches and throws when more
                // than one row matches.
                return connection.Query<OrderApiModel>(OrderSql, new { Id = id }).SingleOrDefault();
            }
        }

        public override string TableName { get; } = "c..ORDRE";
        public override string LogRegisterName { get; } = "orders";
    }
}
