using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
 
namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddUseridtoActionPlanTrigger : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddUseridtoActionPlanTrigger));

        string IMigrationMetadata.Id
        {
            get { return "201609091407522_Add Userid to ActionPlan Trigger"; }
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
            AddColumn("dbo.ActionPlanTriggers", "UserId", c => c.Int());
            AddForeignKey("dbo.ActionPlanTriggers", "UserId", "dbo.Users", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ActionPlanTriggers", "UserId", "dbo.Users");
            DropColumn("dbo.ActionPlanTriggers", "UserId");
        }
    }
}
