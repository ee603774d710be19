/*
 * Creates APGFloorAssignments, a table whose rows each tie one AccessPrivilegeGroups row to one
 * Floors row under one UserTimeZones row. All three ids are required and enforced by foreign keys,
 * and Down removes those keys in reverse order before dropping the table.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddFloorAsssignmentstoAPG : DbMigration
    {
        public override void Up()
        {
            // These keys set no cascadeDelete, so a referenced group, floor or time zone cannot be
            // deleted while an assignment still points to it.
            CreateTable(
                "dbo.APGFloorAssignments",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AccessPrivilegeGroupId = c.Int(nullable: false),
                        FloorId = c.Int(nullable: false),
                        UserTimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AccessPrivilegeGroups", t => t.AccessPrivilegeGroupId)
                .ForeignKey("dbo.Floors", t => t.FloorId)
                .ForeignKey("dbo.UserTimeZones", t => t.UserTimeZoneId);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.APGFloorAssignments", "UserTimeZoneId", "dbo.UserTimeZones");
            DropForeignKey("dbo.APGFloorAssignments", "FloorId", "dbo.Floors");
            DropForeignKey("dbo.APGFloorAssignments", "AccessPrivilegeGroupId", "dbo.AccessPrivilegeGroups");
            DropTable("dbo.APGFloorAssignments");
        }
    }
}
