/*
 * Makes InputTimeZoneId and OutputTimeZoneId on HolidayIOGroupAssignments nullable on Up, and
 * non-null again on Down. In each direction the two foreign keys are dropped, the columns are
 * altered and the keys are recreated, since SQL Server will not alter a column that a foreign key
 * depends on.
 */
using System.Data.Entity.Migrations;
using System.Linq;

namespace ProtectorNet
{
    /// <summary>
    /// Changes InputTimeZoneId and OutputTimeZoneId from non-null to null.
    /// </summary>
    public partial class UpdateHolidayIOAssignment2 : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.HolidayIOGroupAssignments", "InputTimeZoneId", "dbo.HolidayInputGroupTimeZones");
            DropForeignKey("dbo.HolidayIOGroupAssignments", "OutputTimeZoneId", "dbo.HolidayOutputGroupTimeZones");
            AlterColumn("dbo.HolidayIOGroupAssignments", "InputTimeZoneId", c => c.Int());
            AlterColumn("dbo.HolidayIOGroupAssignments", "OutputTimeZoneId", c => c.Int());
            AddForeignKey("dbo.HolidayIOGroupAssignments", "InputTimeZoneId", "dbo.HolidayInputGroupTimeZones", "Id");
            AddForeignKey("dbo.HolidayIOGroupAssignments", "OutputTimeZoneId", "dbo.HolidayOutputGroupTimeZones", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.HolidayIOGroupAssignments", "OutputTimeZoneId", "dbo.HolidayOutputGroupTimeZones");
            DropForeignKey("dbo.HolidayIOGroupAssignments", "InputTimeZoneId", "dbo.HolidayInputGroupTimeZones");
            // Making the column non-null fails if any row holds null in it at that point, so such
            // rows need a time zone id before rolling back.
            AlterColumn("dbo.HolidayIOGroupAssignments", "OutputTimeZoneId", c => c.Int(nullable: false));
            AlterColumn("dbo.HolidayIOGroupAssignments", "InputTimeZoneId", c => c.Int(nullable: false));
            AddForeignKey("dbo.HolidayIOGroupAssignments", "OutputTimeZoneId", "dbo.HolidayOutputGroupTimeZones", "Id");
            AddForeignKey("dbo.HolidayIOGroupAssignments", "InputTimeZoneId", "dbo.HolidayInputGroupTimeZones", "Id");
        }
    }
}
