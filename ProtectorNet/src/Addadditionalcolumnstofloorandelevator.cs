using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class Addadditionalcolumnstofloorandelevator : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Addadditionalcolumnstofloorandelevator));

        string IMigrationMetadata.Id
        {
            get { return "201408191817389_Add additional columns to floor and elevator"; }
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
            AddColumn("dbo.Floors", "RelayIndex", c => c.Int(nullable: false));
            AddColumn("dbo.Floors", "ExpanderIndex", c => c.Int(nullable: false));
            AddColumn("dbo.Floors", "HolidayTimeZoneGroupId", c => c.Int(nullable: false));
            AddColumn("dbo.Floors", "FloorTimeZoneId", c => c.Int(nullable: false));
            AddForeignKey("dbo.Floors", "FloorTimeZoneId", "dbo.FloorTimeZones", "Id");
            AddForeignKey("dbo.Floors", "HolidayTimeZoneGroupId", "dbo.HolidayFloorGroups", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Floors", "HolidayTimeZoneGroupId", "dbo.HolidayFloorGroups");
            DropForeignKey("dbo.Floors", "FloorTimeZoneId", "dbo.FloorTimeZones");
            DropColumn("dbo.Floors", "FloorTimeZoneId");
            DropColumn("dbo.Floors", "HolidayTimeZoneGroupId");
            DropColumn("dbo.Floors", "ExpanderIndex");
            DropColumn("dbo.Floors", "RelayIndex");
        }
    }
}
