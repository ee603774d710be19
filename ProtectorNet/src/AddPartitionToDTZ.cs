/*
 * Moves door time zones from customer ownership to partition ownership. Up builds and links
 * PartitionId before dropping CustomerId. Down does the reverse: it restores CustomerId first,
 * then removes PartitionId.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionToDTZ : DbMigration
    {
        public override void Up()
        {
            // The column starts nullable so rows that already exist can take it before they get a
            // value.
            AddColumn("dbo.DoorTimeZones", "PartitionId", c => c.Int(nullable: true));
            this.Sql("Update dbo.DoorTimeZones set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            // Every row now has a partition id, so the column can be made NOT NULL.
            AlterColumn("dbo.DoorTimeZones", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.DoorTimeZones", "PartitionId");
            AddForeignKey("dbo.DoorTimeZones", "PartitionId", "dbo.Partitions", "Id");
            // The key and the index are dropped before the column, because SQL Server will not
            // drop a column they reference.
            DropForeignKey("dbo.DoorTimeZones", "CustomerId", "dbo.Customers");
            DropIndex("dbo.DoorTimeZones", new[] { "CustomerId" });
            DropColumn("dbo.DoorTimeZones", "CustomerId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.DoorTimeZones", "CustomerId", c => c.Int(nullable: false));
            DropForeignKey("dbo.DoorTimeZones", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.DoorTimeZones", new[] { "PartitionId" });
            DropColumn("dbo.DoorTimeZones", "PartitionId");
            CreateIndex("dbo.DoorTimeZones", "CustomerId");
            AddForeignKey("dbo.DoorTimeZones", "CustomerId", "dbo.Customers", "Id");
        }
    }
}
