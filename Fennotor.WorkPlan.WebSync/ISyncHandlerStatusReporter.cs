/*
 * Returned by ISyncStatusTracker.StartHandler; it reports success or failure and is disposable.
 */
using System;

namespace Fennotor.WorkPlan.WebSync
{
    public interface ISyncHandlerStatusReporter : IDisposable
    {
        void ReportSuccess();
        void ReportFailure();
    }
}
