/*
 * Gives holiday door groups a required PartitionId that references Partitions, and removes their
 * CustomerId link. The steps and their order match the door time zone migration. Down puts
 * CustomerId back before it takes PartitionId away.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionToHDG : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.HolidayDoorGroups", "PartitionId", c => c.Int(nullable: true));
            // Every row gets the id of the one partition that top 1 returns. If Partitions is
            // empty, no row is updated, and the NOT NULL change below then fails on any existing
            // row.
            this.Sql("Update dbo.HolidayDoorGroups set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.HolidayDoorGroups", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.HolidayDoorGroups", "PartitionId");
            AddForeignKey("dbo.HolidayDoorGroups", "PartitionId", "dbo.Partitions", "Id");
            // The Partitions link is complete at this point, so the customer key, index and column
            // can be removed in that order.
            DropForeignKey("dbo.HolidayDoorGroups", "CustomerId", "dbo.Customers");
            DropIndex("dbo.HolidayDoorGroups", new[] { "CustomerId" });
            DropColumn("dbo.HolidayDoorGroups", "CustomerId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.HolidayDoorGroups", "CustomerId", c => c.Int(nullable: false));
            DropForeignKey("dbo.HolidayDoorGroups", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.HolidayDoorGroups", new[] { "PartitionId" });
            DropColumn("dbo.HolidayDoorGroups", "PartitionId");
            CreateIndex("dbo.HolidayDoorGroups", "CustomerId");
            AddForeignKey("dbo.HolidayDoorGroups", "CustomerId", "dbo.Customers", "Id");
        }
    }
}
