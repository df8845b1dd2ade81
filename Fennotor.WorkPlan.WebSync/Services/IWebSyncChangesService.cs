/*
 * Gives a change manager for one table, filtered by where conditions.
 */
namespace Fennotor.WorkPlan.WebSync.Services
{
    public interface IWebSyncChangesService
    {
        IWebSyncChangesTableManager CreateForTable(string table, string[] whereConditions);
    }
}
