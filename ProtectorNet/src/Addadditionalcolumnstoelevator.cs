using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class Addadditionalcolumnstoelevator : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Addadditionalcolumnstoelevator));

        string IMigrationMetadata.Id
        {
            get { return "201408151713474_Add additional columns to elevator"; }
        }

        string IMigrationMetadata.Source
        {
            get { return Resources.GetString("Source"); }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.Elevators", "ButtonSensing", c => c.Boolean(nullable: false, defaultValueSql: "0"));
            AddColumn("dbo.Elevators", "BritishFloorNumbering", c => c.Boolean(nullable: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Elevators", "BritishFloorNumbering");
            DropColumn("dbo.Elevators", "ButtonSensing");
        }
    }
}
