using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
 
namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddActionTriggerState : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddActionTriggerState));

        string IMigrationMetadata.Id
        {
            get { return "201609132049368_Add Action Trigger State"; }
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
            AddColumn("dbo.ActionPlanTriggers", "State", c => c.Int(nullable: false));
            DropColumn("dbo.ActionPlanTriggers", "NotificationType");
        }
        
        public override void Down()
        {
            AddColumn("dbo.ActionPlanTriggers", "NotificationType", c => c.Int(nullable: false));
            DropColumn("dbo.ActionPlanTriggers", "State");
        }
    }
}
