using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
 
namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddLoggingLeveltoTriggers : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddLoggingLeveltoTriggers));

        string IMigrationMetadata.Id
        {
            get { return "201609201418213_Add Logging Level to Triggers"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            AddColumn("dbo.ActionPlanTriggers", "Logging", c => c.Int(nullable: false, defaultValueSql: "1"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ActionPlanTriggers", "Logging");
        }
    }
}
