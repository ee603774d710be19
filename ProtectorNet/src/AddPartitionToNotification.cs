/*
 * Adds a required PartitionId to notifications and links it to Partitions. Existing rows are first
 * filled with one partition's id. This migration never touches a customer column.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionToNotification : DbMigration
    {
        public override void Up()
        {
            // The column is added as nullable first, so existing rows are accepted until the
            // update below fills them.
            AddColumn("dbo.Notifications", "PartitionId", c => c.Int(nullable: true));
            this.Sql("Update dbo.Notifications set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.Notifications", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.Notifications", "PartitionId");
            AddForeignKey("dbo.Notifications", "PartitionId", "dbo.Partitions", "Id");
           
        }
        
        /// <summary>
        /// Down only removes the partition link, in reverse order: key, then index, then column.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.Notifications", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.Notifications", new[] { "PartitionId" });
            DropColumn("dbo.Notifications", "PartitionId");
        }
    }
}
