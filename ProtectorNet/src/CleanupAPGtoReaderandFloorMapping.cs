/*
 * Swaps the identity Id keys of dbo.APGFloorAssignments and dbo.APGReaderAssignments for composite
 * keys of time zone, group and floor or reader, and switches back on Down.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class CleanupAPGtoReaderandFloorMapping : DbMigration
    {
        public override void Up()
        {
            // The old keys go first, and each Id column is dropped only after no key uses it.
            DropPrimaryKey("dbo.APGFloorAssignments");
            DropPrimaryKey("dbo.APGReaderAssignments");
            AddPrimaryKey("dbo.APGFloorAssignments", new[] { "UserTimeZoneId", "AccessPrivilegeGroupId", "FloorId" });
            AddPrimaryKey("dbo.APGReaderAssignments", new[] { "UserTimeZoneId", "AccessPrivilegeGroupId", "ReaderId" });
            DropColumn("dbo.APGFloorAssignments", "Id");
            DropColumn("dbo.APGReaderAssignments", "Id");
        }
        
        public override void Down()
        {
            // The identity fill numbers the existing rows, so Id can become the key again.
            AddColumn("dbo.APGReaderAssignments", "Id", c => c.Int(nullable: false, identity: true));
            AddColumn("dbo.APGFloorAssignments", "Id", c => c.Int(nullable: false, identity: true));
            DropPrimaryKey("dbo.APGReaderAssignments");
            DropPrimaryKey("dbo.APGFloorAssignments");
            AddPrimaryKey("dbo.APGReaderAssignments", "Id");
            AddPrimaryKey("dbo.APGFloorAssignments", "Id");
        }
    }
}
