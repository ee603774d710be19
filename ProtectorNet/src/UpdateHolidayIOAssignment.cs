/*
 * Merges the separate holiday input and output assignment tables into one table,
 * HolidayIOGroupAssignments, where each row links a device group and a holiday to both an input
 * and an output time zone. Up renames the group table, removes the old tables' keys, creates the
 * new table and drops the old ones, and Down runs these steps in reverse. No rows are copied
 * between the old and new assignment tables in either direction.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateHolidayIOAssignment : DbMigration
    {
        public override void Up()
        {
            // The rename must come before CreateTable, whose DeviceGroupId key points at
            // dbo.HolidayIOGroups.
            RenameTable("dbo.HolidayDeviceGroups", "HolidayIOGroups");
            DropForeignKey("dbo.HolidayInputGroupAssignments", "HolidayId", "dbo.Holidays");
            DropForeignKey("dbo.HolidayOutputGroupAssignments", "HolidayId", "dbo.Holidays");
            // The group table is still named by its old name here, since that is the principal the
            // existing constraint was created against.
            DropForeignKey("dbo.HolidayOutputGroupAssignments", "OutputGroupId", "dbo.HolidayDeviceGroups");
            DropForeignKey("dbo.HolidayOutputGroupAssignments", "TimeZoneId", "dbo.HolidayOutputGroupTimeZones");
            DropForeignKey("dbo.HolidayInputGroupAssignments", "InputGroupId", "dbo.HolidayDeviceGroups");
            DropForeignKey("dbo.HolidayInputGroupAssignments", "TimeZoneId", "dbo.HolidayInputGroupTimeZones");
            // Every foreign key cascades, so deleting a group, holiday or either time zone row
            // deletes the assignment rows that reference it.
            CreateTable(
                "dbo.HolidayIOGroupAssignments",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DeviceGroupId = c.Int(nullable: false),
                        HolidayId = c.Int(nullable: false),
                        InputTimeZoneId = c.Int(nullable: false),
                        OutputTimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.HolidayIOGroups", t => t.DeviceGroupId, cascadeDelete: true)
                .ForeignKey("dbo.Holidays", t => t.HolidayId, cascadeDelete: true)
                .ForeignKey("dbo.HolidayInputGroupTimeZones", t => t.InputTimeZoneId, cascadeDelete: true)
                .ForeignKey("dbo.HolidayOutputGroupTimeZones", t => t.OutputTimeZoneId, cascadeDelete: true);
            
            // The old tables are dropped only after their keys are gone and the replacement
            // exists.
            DropTable("dbo.HolidayInputGroupAssignments");
            DropTable("dbo.HolidayOutputGroupAssignments");
        }
        
        public override void Down()
        {
            // Both old tables are recreated with primary keys only, and their foreign keys are
            // added at the end, once HolidayDeviceGroups exists again.
            CreateTable(
                "dbo.HolidayOutputGroupAssignments",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OutputGroupId = c.Int(nullable: false),
                        HolidayId = c.Int(nullable: false),
                        TimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.HolidayInputGroupAssignments",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        InputGroupId = c.Int(nullable: false),
                        HolidayId = c.Int(nullable: false),
                        TimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // The new table's four keys are dropped before the table itself.
            DropForeignKey("dbo.HolidayIOGroupAssignments", "OutputTimeZoneId", "dbo.HolidayOutputGroupTimeZones");
            DropForeignKey("dbo.HolidayIOGroupAssignments", "InputTimeZoneId", "dbo.HolidayInputGroupTimeZones");
            DropForeignKey("dbo.HolidayIOGroupAssignments", "HolidayId", "dbo.Holidays");
            DropForeignKey("dbo.HolidayIOGroupAssignments", "DeviceGroupId", "dbo.HolidayIOGroups");
            DropTable("dbo.HolidayIOGroupAssignments");
            // The old name comes back before the keys that point at it.
            RenameTable("dbo.HolidayIOGroups", "HolidayDeviceGroups");
            // These six keys match the ones Up removed, each with cascade delete, so removing a
            // holiday, group or time zone again deletes the dependent rows.
            AddForeignKey("dbo.HolidayInputGroupAssignments", "TimeZoneId", "dbo.HolidayInputGroupTimeZones", "Id", cascadeDelete: true);
            AddForeignKey("dbo.HolidayInputGroupAssignments", "InputGroupId", "dbo.HolidayDeviceGroups", "Id", cascadeDelete: true);
            AddForeignKey("dbo.HolidayOutputGroupAssignments", "TimeZoneId", "dbo.HolidayOutputGroupTimeZones", "Id", cascadeDelete: true);
            AddForeignKey("dbo.HolidayOutputGroupAssignments", "OutputGroupId", "dbo.HolidayDeviceGroups", "Id", cascadeDelete: true);
            AddForeignKey("dbo.HolidayOutputGroupAssignments", "HolidayId", "dbo.Holidays", "Id", cascadeDelete: true);
            AddForeignKey("dbo.HolidayInputGroupAssignments", "HolidayId", "dbo.Holidays", "Id", cascadeDelete: true);
        }
    }
}
