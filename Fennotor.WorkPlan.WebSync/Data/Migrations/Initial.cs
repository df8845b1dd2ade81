/*
 * Sets up the schema for tracking syncs: one table keeps a single last synced time per register,
 * and another maps each approval remark id to a next id. Down undoes Up.
 */
namespace Fennotor.WorkPlan.WebSync.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
            // The unique index on Register, whose values are capped at 50 characters, rejects a
            // second row for the same register.
            CreateTable(
                "WorkPlanWebSync.ChangeSyncTracker",
                c => new
                    {
                        RecordId = c.Int(nullable: false, identity: true),
                        Register = c.String(nullable: false, maxLength: 50),
                        SyncedDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.RecordId)
                .Index(t => t.Register, unique: true);
            
            // Keying on ApprovalRemarkId allows only one next id per remark, and no foreign keys
            // tie either id to another table.
            CreateTable(
                "WorkPlanWebSync.SyncApprovalRemarksLinks",
                c => new
                    {
                        ApprovalRemarkId = c.Int(nullable: false),
                        ApprovalRemarkNextId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ApprovalRemarkId);
            
        }
        
        public override void Down()
        {
            DropIndex("WorkPlanWebSync.ChangeSyncTracker", new[] { "Register" });
            DropTable("WorkPlanWebSync.SyncApprovalRemarksLinks");
            DropTable("WorkPlanWebSync.ChangeSyncTracker");
        }
    }
}
