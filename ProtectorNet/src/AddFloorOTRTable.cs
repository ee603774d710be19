/*
 * Adds the FloorOneTimeRunTimeZones table, which links floors to partitions with a time window and
 * a maximum unlock time, and removes it on rollback. In both directions the partition foreign key
 * on DoorOneTimeRunTimeZones is dropped first and re-created last, so that key ends up the same as
 * before.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddFloorOTRTable : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.DoorOneTimeRunTimeZones", "PartitionId", "dbo.Partitions");
            // FloorId and PartitionId are required and each gets a foreign key. RowVersion is a
            // rowversion column that SQL Server fills in itself on every insert and update.
            CreateTable(
                "dbo.FloorOneTimeRunTimeZones",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FloorId = c.Int(nullable: false),
                        TimeZone = c.String(nullable: false, maxLength: 60),
                        Description = c.String(maxLength: 255),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        StartDateTime = c.DateTime(nullable: false),
                        EndDateTime = c.DateTime(nullable: false),
                        MaxUnlockTimeInSeconds = c.Int(nullable: false),
                        PartitionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Floors", t => t.FloorId)
                .ForeignKey("dbo.Partitions", t => t.PartitionId);
            
            // Puts back the door table's partition key that was dropped at the start of Up, again
            // pointing at Partitions.Id.
            AddForeignKey("dbo.DoorOneTimeRunTimeZones", "PartitionId", "dbo.Partitions", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.DoorOneTimeRunTimeZones", "PartitionId", "dbo.Partitions");
            // The new table's two foreign keys are dropped before the table itself.
            DropForeignKey("dbo.FloorOneTimeRunTimeZones", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.FloorOneTimeRunTimeZones", "FloorId", "dbo.Floors");
            DropTable("dbo.FloorOneTimeRunTimeZones");
            // Re-creates the door partition key dropped at the start of Down.
            AddForeignKey("dbo.DoorOneTimeRunTimeZones", "PartitionId", "dbo.Partitions", "Id");
        }
    }
}
