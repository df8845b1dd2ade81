/*
 * Builds each WorkPlanWebSyncContext on a freshly opened connection switched to the database
 * behind alias t; the context owns that connection, so disposing the context disposes the
 * connection too.
 */
using Fennotor.WorkPlan.WebSync.Data;

namespace Fennotor.WorkPlan.WebSync.Factories
{
    public class WebSyncContextFactory : IWebSyncContextFactory
    {
        readonly IConnectionFactory connectionFactory;

        public WebSyncContextFactory(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        public WorkPlanWebSyncContext CreateWebSyncContext()
        {
            return new WorkPlanWebSyncContext(connectionFactory.CreateForDatabase("t"), true);
        }
    }
}
