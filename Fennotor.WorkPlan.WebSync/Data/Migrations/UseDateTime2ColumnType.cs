/*
 * Switches SyncedDate to datetime2 with seven fractional-second digits, and Down switches it back.
 */
namespace Fennotor.WorkPlan.WebSync.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UseDateTime2ColumnType : DbMigration
    {
        public override void Up()
        {
            AlterColumn("WorkPlanWebSync.ChangeSyncTracker", "SyncedDate", c => c.DateTime(nullable: false, precision: 7, storeType: "datetime2"));
        }
        
        public override void Down()
        {
            // With no store type given, the column goes back to the provider's default date type,
            // so stored values may lose precision.
            AlterColumn("WorkPlanWebSync.ChangeSyncTracker", "SyncedDate", c => c.DateTime(nullable: false));
        }
    }
}
