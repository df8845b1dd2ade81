/*
 * Lists a table's changes and locks one change by its id.
 */
namespace Fennotor.WorkPlan.WebSync.Services
{
    public interface IWebSyncChangesTableManager
    {
        Change[] GetChangedIds();
        IChangeLock GetLock(int changeId);
    }
}
