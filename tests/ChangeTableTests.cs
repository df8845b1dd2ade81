/*
 * Tests the change table kept for c..DEBITOR through the manager that CreateForTable returns. Each
 * test inserts rows by SQL and reads the status column back through Statuses. GetChangedIds lists
 * the pending work. GetLock claims one change until the lock is completed, failed or marked
 * invalid, or until it is left to age.
 */
using System.Linq;
using Fennotor.WorkPlan.WebSync.Factories;
using Fennotor.WorkPlan.WebSync.Services;
using Xunit;
using static Fennotor.WorkPlan.WebSync.Tests.StandIns;

namespace Fennotor.WorkPlan.WebSync.Tests
{
    public class ChangeTableTests
    {
        /// <summary>
        /// The initializer runs before the constructor's Reset, and xUnit makes a new instance for
        /// every test, so each test gets a fresh manager.
        /// </summary>
        readonly IWebSyncChangesTableManager customers =
            new WebSyncChangesService(ErpConnections, new WebSyncContextFactory(ErpConnections)).CreateForTable("c..DEBITOR", new string[0]);

        public ChangeTableTests()
        {
            Reset();
        }

        [Fact]
        public void RepeatedChangesOfARowAreMarkedDuplicate()
        {
            Sql("INSERT INTO c..DEBITOR VALUES (1, 1); UPDATE c..DEBITOR SET NameID = 2; UPDATE c..DEBITOR SET NameID = 3");

            // Only the first update is listed. Listing leaves those rows at 0, and the second
            // update of the same row is marked -4.
            Assert.Equal(new[] { "1 insert", "2 update" }, customers.GetChangedIds().Select(c => c.Id + " " + c.ChangeType));
            Assert.Equal("0|0|-4", Statuses("c..dbo_DEBITOR_Changes"));
        }

        [Fact]
        public void ALockIsTakenOnceAndReleasedWithItsStatus()
        {
            Sql("INSERT INTO c..DEBITOR VALUES (1, 1), (2, 1), (3, 1), (4, 1), (5, 1)");
            using (IChangeLock changeLock = customers.GetLock(1))
            {
                Assert.Null(customers.GetLock(1));
                changeLock.Complete();
            }
            using (IChangeLock changeLock = customers.GetLock(2))
            {
                changeLock.Fail("down");
            }
            using (IChangeLock changeLock = customers.GetLock(3))
            {
                changeLock.Invalid("bad");
            }
            customers.GetLock(4);
            customers.GetLock(5);
            Sql("UPDATE c..dbo_DEBITOR_Changes SET SyncDate = UTC_TIMESTAMP() - INTERVAL 11 MINUTE WHERE Id = 5");

            // Disposing after Complete, Fail or Invalid keeps the status they set (1, -1 or -3,
            // with their text). The two locks that were never released stay at -2.
            Assert.Equal("1|-1 down|-3 bad|-2|-2", Statuses("c..dbo_DEBITOR_Changes"));
            // Failed changes and locks older than ten minutes come back, and such a lock can be taken again.
            Assert.Equal(new[] { 2, 5 }, customers.GetChangedIds().Select(c => c.AffectedId));
            Assert.NotNull(customers.GetLock(5));
        }
    }
}
