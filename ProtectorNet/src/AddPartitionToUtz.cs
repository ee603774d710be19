/*
 * Gives each user time zone a required PartitionId that references Partitions; Down drops the key,
 * index and column in that order.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionToUtz : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.UserTimeZones", "PartitionId", c => c.Int(nullable: false));
            // Sets every existing row to a single id from partitions, so all current user time
            // zones land in one partition.
            Sql("Update dbo.UserTimeZones set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.UserTimeZones", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.UserTimeZones", "PartitionId");
            // Cascade delete means that removing a partition also deletes its user time zones.
            AddForeignKey("dbo.UserTimeZones", "PartitionId", "dbo.Partitions", "Id", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.UserTimeZones", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.UserTimeZones", new[] { "PartitionId" });
            DropColumn("dbo.UserTimeZones", "PartitionId");
        }
    }
}
