/*
 * Gets and sets the last synced time for each register name.
 */
using System;

namespace Fennotor.WorkPlan.WebSync.Services
{
    public interface ISyncTrackerService
    {
        DateTime GetLastSynced(string register);
        void SetLastSynced(string register, DateTime lastSyncedTime);
    }
}
