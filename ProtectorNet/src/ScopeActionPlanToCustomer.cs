using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
 
namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ScopeActionPlanToCustomer : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ScopeActionPlanToCustomer));

        string IMigrationMetadata.Id
        {
            get { return "201609011801461_Scope ActionPlan To Customer"; }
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
            AddColumn("dbo.ActionPlans", "CustomerId", c => c.Int(nullable: false));
            AddColumn("dbo.ActionPlans", "DeletedOn", c => c.DateTime());
            AlterColumn("dbo.ActionPlans", "Name", c => c.String(nullable: false, maxLength: 120));
            AlterColumn("dbo.ActionPlans", "Contents", c => c.String(nullable: false));
            AddForeignKey("dbo.ActionPlans", "CustomerId", "dbo.Customers", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ActionPlans", "CustomerId", "dbo.Customers");
            AlterColumn("dbo.ActionPlans", "Contents", c => c.String());
            AlterColumn("dbo.ActionPlans", "Name", c => c.String());
            DropColumn("dbo.ActionPlans", "DeletedOn");
            DropColumn("dbo.ActionPlans", "CustomerId");
        }
    }
}
