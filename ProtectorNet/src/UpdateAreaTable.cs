/*
 * Adds a nullable DeletedOn date and a required PartitionId, with a foreign key to Partitions, to
 * the Areas table; Down drops the key before the columns.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateAreaTable : DbMigration
    {
        public override void Up()
        {
            // Nullable, so rows already in Areas keep null here.
            AddColumn("dbo.Areas", "DeletedOn", c => c.DateTime());
            AddColumn("dbo.Areas", "PartitionId", c => c.Int(nullable: false));
            AddForeignKey("dbo.Areas", "PartitionId", "dbo.Partitions", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Areas", "PartitionId", "dbo.Partitions");
            DropColumn("dbo.Areas", "PartitionId");
            DropColumn("dbo.Areas", "DeletedOn");
        }
    }
}
