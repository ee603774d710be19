using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class Addadditionalcolumnstoelevatorpanel : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Addadditionalcolumnstoelevatorpanel));

        string IMigrationMetadata.Id
        {
            get { return "201408181618175_Add additional columns to elevator panel"; }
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
            AddColumn("dbo.HardwarePanels", "NumberOfIO8Expanders", c => c.Int(nullable: false, defaultValueSql: "0"));
            AddColumn("dbo.Elevators", "StartingFloorNumber", c => c.Int(nullable: false));
            AddColumn("dbo.Elevators", "NumberOfFloors", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Elevators", "NumberOfFloors");
            DropColumn("dbo.Elevators", "StartingFloorNumber");
            DropColumn("dbo.HardwarePanels", "NumberOfIO8Expanders");
        }
    }
}
