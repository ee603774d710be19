using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
 
namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Addalloweddrifttotrigger : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Addalloweddrifttotrigger));

        string IMigrationMetadata.Id
        {
            get { return "201609191731233_Add allowed drift to trigger"; }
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
            AddColumn("dbo.ActionPlanTriggers", "AllowedDrift", c => c.Int(nullable: false, defaultValueSql: "10"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ActionPlanTriggers", "AllowedDrift");
        }
    }
}
