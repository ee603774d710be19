using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
 
namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddDescriptiontoActionPlan : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddDescriptiontoActionPlan));

        string IMigrationMetadata.Id
        {
            get { return "201609081813478_Add Description to Action Plan"; }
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
            AddColumn("dbo.ActionPlans", "Description", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ActionPlans", "Description");
        }
    }
}
