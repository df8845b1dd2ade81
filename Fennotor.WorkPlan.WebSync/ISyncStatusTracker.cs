/*
 * Starts named handler runs and lists the names of the active ones.
 */
namespace Fennotor.WorkPlan.WebSync
{
    public interface ISyncStatusTracker
    {
        ISyncHandlerStatusReporter StartHandler(string name);
        string[] GetActiveHandlerNames();
    }
}
