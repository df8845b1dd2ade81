/*
 * Hands each table a new WebSyncChangesTableManager that shares this service's connection and
 * context factories. Nothing is cached, so every call yields a fresh manager.
 */
using Fennotor.WorkPlan.WebSync.Data;

namespace Fennotor.WorkPlan.WebSync.Services
{
    public class WebSyncChangesService : IWebSyncChangesService
    {
        readonly IConnectionFactory connectionFactory;
        readonly IWebSyncContextFactory webSyncContextFactory;
        /// <summary>
        /// The table name must have three dot-separated parts.
        /// </summary>
        public IWebSyncChangesTableManager CreateForTable(string table, string[] whereConditions)
        {
            return new WebSyncChangesTableManager(connectionFactory, webSyncContextFactory, table, whereConditions);
        }

        public WebSyncChangesService(IConnectionFactory connectionFactory, IWebSyncContextFactory webSyncContextFactory)
        {
            this.connectionFactory = connectionFactory;
            this.webSyncContextFactory = webSyncContextFactory;
        }
    }
}
