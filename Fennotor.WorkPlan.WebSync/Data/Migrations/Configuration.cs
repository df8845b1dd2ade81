/*
 * Migration settings for the sync's context; automatic migrations are off, so only explicit
 * migrations change the schema.
 */
namespace Fennotor.WorkPlan.WebSync.Data.Migrations
{
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<WorkPlanWebSyncContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }
    }
}
