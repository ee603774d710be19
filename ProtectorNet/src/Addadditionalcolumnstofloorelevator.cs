/*
 * Entity Framework migration: Up adds four required integer columns to the Floors table and links
 * two of them by foreign key to FloorTimeZones and HolidayFloorGroups, and Down undoes this in
 * reverse order.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;

    public class Addadditionalcolumnstofloorelevator : DbMigration
    {
        public override void Up()
        {
            // The false argument is nullable, so each new column is NOT NULL.
            this.AddColumn("dbo.Floors", "RelayIndex", c => c.Int(false));
            this.AddColumn("dbo.Floors", "ExpanderIndex", c => c.Int(false));
            this.AddColumn("dbo.Floors", "HolidayTimeZoneGroupId", c => c.Int(false));
            this.AddColumn("dbo.Floors", "FloorTimeZoneId", c => c.Int(false));
            // Runs after the AddColumn calls, because each constraint needs its column to exist.
            this.AddForeignKey("dbo.Floors", "FloorTimeZoneId", "dbo.FloorTimeZones", "Id");
            this.AddForeignKey("dbo.Floors", "HolidayTimeZoneGroupId", "dbo.HolidayFloorGroups", "Id");
        }
        
        public override void Down()
        {
            // Drops the constraints first, since a column still referenced by a foreign key cannot
            // be dropped.
            this.DropForeignKey("dbo.Floors", "HolidayTimeZoneGroupId", "dbo.HolidayFloorGroups");
            this.DropForeignKey("dbo.Floors", "FloorTimeZoneId", "dbo.FloorTimeZones");
            this.DropColumn("dbo.Floors", "FloorTimeZoneId");
            this.DropColumn("dbo.Floors", "HolidayTimeZoneGroupId");
            this.DropColumn("dbo.Floors", "ExpanderIndex");
            this.DropColumn("dbo.Floors", "RelayIndex");
        }
    }
}
