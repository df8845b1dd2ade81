/*
 * Stores, for each register name, the time up to which a sync has run, in the ChangeSyncTracker
 * table of the web-sync context. Each call opens and disposes its own context.
 */
using System;
using System.Linq;
using Fennotor.WorkPlan.WebSync.Data;

namespace Fennotor.WorkPlan.WebSync.Services
{
    public class SyncTrackerService : ISyncTrackerService
    {
        readonly IWebSyncContextFactory webSyncContextFactory;

        public SyncTrackerService(IWebSyncContextFactory webSyncContextFactory)
        {
            this.webSyncContextFactory = webSyncContextFactory;
        }

        public DateTime GetLastSynced(string register)
        {
            using (WorkPlanWebSyncContext db = webSyncContextFactory.CreateWebSyncContext())
            {
                // SingleOrDefault throws if two rows share the same register.
                var changeSyncTracker = db.ChangeSyncTracker.SingleOrDefault(cst => cst.Register == register);
                if (changeSyncTracker == null)
                {
                    return new DateTime(1970,01,01, 0,0,0, DateTimeKind.Utc);
                }
                // The read value is relabelled as UTC without conversion, matching the UTC value
                // SetLastSynced writes.
                return DateTime.SpecifyKind(changeSyncTracker.SyncedDate, DateTimeKind.Utc);
            }
        }

        public void SetLastSynced(string register, DateTime lastSyncedTime)
        {
            using (WorkPlanWebSyncContext db = webSyncContextFactory.CreateWebSyncContext())
            {
                var changeSyncTracker = db.ChangeSyncTracker.SingleOrDefault(cst => cst.Register == register);
                if (changeSyncTracker == null)
                {
                    // The first call for a register inserts its row; later calls update that row.
                    changeSyncTracker = db.ChangeSyncTracker.Create();
                    changeSyncTracker.Register = register;
                    db.ChangeSyncTracker.Add(changeSyncTracker);
                }

                // ToUniversalTime shifts Local and Unspecified values to UTC and leaves UTC values
                // unchanged.
                changeSyncTracker.SyncedDate = lastSyncedTime.ToUniversalTime();
                db.SaveChanges();
            }
        }
    }
}
