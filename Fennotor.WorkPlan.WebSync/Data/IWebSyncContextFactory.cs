/*
 * Hands out a new WorkPlanWebSyncContext for the sync's own tables.
 */
namespace Fennotor.WorkPlan.WebSync.Data
{
    public interface IWebSyncContextFactory
    {
        WorkPlanWebSyncContext CreateWebSyncContext();
    }
}
