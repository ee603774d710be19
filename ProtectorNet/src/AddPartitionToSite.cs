/*
 * Puts each site in a partition with the add, backfill, then require pattern; Down drops the
 * foreign key, index and column.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionToSite : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Sites", "PartitionId", c => c.Int());
            // All existing sites get one id from partitions; at least one partition must exist, or
            // the non-nullable alter that follows fails on the nulls.
            Sql("Update dbo.Sites set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.Sites", "PartitionId", c => c.Int(nullable: false));
            AddForeignKey("dbo.Sites", "PartitionId", "dbo.Partitions", "Id", cascadeDelete: true);
            CreateIndex("dbo.Sites", "PartitionId");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Sites", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.Sites", new[] { "PartitionId" });
            DropColumn("dbo.Sites", "PartitionId");
        }
    }
}
