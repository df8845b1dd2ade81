/*
 * One sync job, run with a reporter for its outcome.
 */
namespace Fennotor.WorkPlan.WebSync
{
    public interface ISyncHandler
    {
        void Sync(ISyncHandlerStatusReporter statusReporter);
    }
}
