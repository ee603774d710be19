using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class AddDisabledColumnToFloor : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddDisabledColumnToFloor));

        string IMigrationMetadata.Id
        {
            get { return "201408201429065_Add Disabled Column To Floor"; }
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
            AddColumn("dbo.Floors", "Disabled", c => c.Boolean(nullable: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Floors", "Disabled");
        }
    }
}
