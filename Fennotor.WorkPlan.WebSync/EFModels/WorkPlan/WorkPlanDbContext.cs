/*
 * EF context over the ApprovalRemarks and ApprovalSyncChanges tables in the WorkPlan schema, built
 * on a connection the caller supplies.
 */
using System.Data.Common;
using System.Data.Entity;

namespace Fennotor.WorkPlan.Data.EFModels.WorkPlan
{
    /// <summary>
    /// The work-plan database's own tables; that database is not migrated from here.
    /// </summary>
    public class WorkPlanDbContext : DbContext
    {
        static WorkPlanDbContext()
        {
            // A null initializer stops EF from creating or checking this database the first time
            // the context is used.
            Database.SetInitializer<WorkPlanDbContext>(null);
        }

        /// <summary>
        /// When contextOwnsConnection is true, disposing the context also disposes the connection.
        /// </summary>
        public WorkPlanDbContext(DbConnection connection, bool contextOwnsConnection) : base(connection, contextOwnsConnection)
        {
        }

        public DbSet<ApprovalRemark> ApprovalRemarks { get; set; }
        public DbSet<ApprovalSyncChange> ApprovalSyncChanges { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.HasDefaultSchema("WorkPlan");
        }
    }
}
