/*
 * Adds a required PartitionId column to DoorPanels with an index and a foreign key to Partitions;
 * Down removes them in reverse order.
 */
using System.Data.Entity.Migrations;
using System.Linq;

namespace ProtectorNet
{
    public partial class AddPartitionIdToPanels : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DoorPanels", "PartitionId", c => c.Int(nullable: true));
            // Fills existing panels with one partition's id; with no partitions, nothing is
            // updated.
            Sql("Update dbo.DoorPanels set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            // Requires every panel already filled, so it must follow the update.
            AlterColumn("dbo.DoorPanels", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.DoorPanels", "PartitionId");
            AddForeignKey("dbo.DoorPanels", "PartitionId", "dbo.Partitions", "Id");
        }

        public override void Down()
        {
            DropForeignKey("dbo.DoorPanels", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.DoorPanels", new[] { "PartitionId" });
            DropColumn("dbo.DoorPanels", "PartitionId");
        }
    }

}
