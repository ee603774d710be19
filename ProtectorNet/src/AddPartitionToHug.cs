/*
 * Places each holiday user group in a partition: Up adds PartitionId, fills it, indexes it and
 * links it to Partitions; Down removes the key, index and column.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionToHug : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.HolidayUserGroups", "PartitionId", c => c.Int(nullable: false));
            // Every row gets the same id, taken from one row of partitions; if partitions is
            // empty, no row is updated.
            Sql("Update dbo.HolidayUserGroups set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.HolidayUserGroups", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.HolidayUserGroups", "PartitionId");
            // No cascade delete is set, so this key gives no cascade on partition deletes.
            AddForeignKey("dbo.HolidayUserGroups", "PartitionId", "dbo.Partitions", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.HolidayUserGroups", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.HolidayUserGroups", new[] { "PartitionId" });
            DropColumn("dbo.HolidayUserGroups", "PartitionId");
        }
    }
}
