namespace Fennotor.WorkPlan.WebSync.Data.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class UseDateTime2ColumnType : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UseDateTime2ColumnType));
        
        string IMigrationMetadata.Id
        {
            get { return "201612070709211_UseDateTime2ColumnType"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
