/*
 * Builds each WorkPlanDbContext on its own freshly opened connection switched to the database
 * behind alias t, the same alias WebSyncContextFactory uses; the context owns that connection and
 * disposes it along with itself.
 */
using Fennotor.WorkPlan.Data.EFModels.WorkPlan;
using Fennotor.WorkPlan.WebSync.Data;

namespace Fennotor.WorkPlan.WebSync.Factories
{
    public class WorkPlanDbContextFactory : IWorkPlanDbContextFactory
    {
        readonly IConnectionFactory connectionFactory;

        public WorkPlanDbContextFactory(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        public WorkPlanDbContext CreateUniTDbContext()
        {
            return new WorkPlanDbContext(connectionFactory.CreateForDatabase("t"), true);
        }
    }
}
