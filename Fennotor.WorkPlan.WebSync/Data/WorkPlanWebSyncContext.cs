using System.Data.Common;
using System.Data.Entity;
using Fennotor.WorkPlan.WebSync.Data.Models;

namespace Fennotor.WorkPlan.WebSync.Data
{
    /// <summary>
    /// The sync's own tables, created by the migrations in Data.Migrations.
    /// </summary>
    public class WorkPlanWebSyncContext : DbContext
    {
        static WorkPlanWebSyncContext()
        {
            Database.SetInitializer<WorkPlanWebSyncContext>(null);
        }

        /// <summary>
        /// For DbMigrator, which gives it the target database's connection.
        /// </summary>
        public WorkPlanWebSyncContext()
        {
        }

        public WorkPlanWebSyncContext(DbConnection connection, bool contextOwnsConnection) : base(connection, contextOwnsConnection)
        {
        }

        public DbSet<ChangeSyncTracker> ChangeSyncTracker { get; set; }
        public DbSet<SyncApprovalRemarksLink> SyncApprovalRemarksLinks { get; set; }
    }
}
