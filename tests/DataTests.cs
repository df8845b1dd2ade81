/*
 * Tests how the sync tables are set up and how Tracker keeps one time per register, starting from
 * the tables that Reset has emptied.
 */
using System;
using Fennotor.WorkPlan.WebSync.Data;
using Xunit;
using static Fennotor.WorkPlan.WebSync.Tests.StandIns;

namespace Fennotor.WorkPlan.WebSync.Tests
{
    public class DataTests
    {
        public DataTests()
        {
            Reset();
        }

        [Fact]
        public void InitializationMakesTheSyncTablesAndASecondRunIsHarmless()
        {
            // The static StandIns constructor has already initialized once, so dropping these
            // tables makes this run create them again.
            Sql("DROP TABLE t..ChangeSyncTracker, t..SyncApprovalRemarksLinks, t..__MigrationHistory");
            var initializer = new WebSyncDataInitializer(ErpConnections);
            initializer.InitializeWebSyncData();
            initializer.InitializeWebSyncData();

            Assert.Equal(0, Query<int>("SELECT COUNT(*) FROM t..ChangeSyncTracker") + Query<int>("SELECT COUNT(*) FROM t..SyncApprovalRemarksLinks"));
            // Two history rows are expected after both runs together.
            Assert.Equal(2, Query<int>("SELECT COUNT(*) FROM t..__MigrationHistory"));
        }

        [Fact]
        public void TheTrackerKeepsOneUtcTimePerRegister()
        {
            // A register that was never set reads as the Unix epoch in UTC.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc), Tracker.GetLastSynced("Orders"));
            Tracker.SetLastSynced("Orders", new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            Tracker.SetLastSynced("Orders", new DateTime(2026, 2, 3, 4, 5, 6, 7, DateTimeKind.Utc));

            DateTime last = Tracker.GetLastSynced("Orders");
            // DateTime equality compares ticks only, so Kind is checked separately. The
            // milliseconds of the second write must survive storage.
            Assert.Equal((new DateTime(2026, 2, 3, 4, 5, 6, 7), DateTimeKind.Utc), (last, last.Kind));
            Assert.Equal(1, Query<int>("SELECT COUNT(*) FROM t..ChangeSyncTracker"));
        }
    }
}
