/*
 * Replaces the join table dbo.PartitionUsers with dbo.UserPartitions, keyed on (User_Id,
 * Partition_Id) with non-cascading foreign keys. It fills the new table by giving every user one
 * partition rather than by copying the old rows. Down rebuilds the old table's schema and drops
 * the new table, moving no rows back.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddUserPartitions : DbMigration
    {
        public override void Up()
        {
            // The old table's foreign keys and indexes are removed before the table itself is
            // dropped at the end of Up.
            DropForeignKey("dbo.PartitionUsers", "Partition_Id", "dbo.Partitions");
            DropForeignKey("dbo.PartitionUsers", "User_Id", "dbo.Users");
            DropIndex("dbo.PartitionUsers", new[] { "Partition_Id" });
            DropIndex("dbo.PartitionUsers", new[] { "User_Id" });
            CreateTable(
                "dbo.UserPartitions",
                c => new
                    {
                        User_Id = c.Int(nullable: false),
                        Partition_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.User_Id, t.Partition_Id })
                .ForeignKey("dbo.Users", t => t.User_Id, cascadeDelete: false)
                .ForeignKey("dbo.Partitions", t => t.Partition_Id, cascadeDelete: false)
                .Index(t => t.User_Id)
                .Index(t => t.Partition_Id);
            
            // This inserts one row per user, each paired with the single id that "top 1" returns.
            // With no users, nothing is inserted. With users but no partitions, the subquery
            // yields NULL, which the non-nullable Partition_Id rejects.
            Sql(@"INSERT INTO UserPartitions (partition_Id, User_Id) Select (select top 1 id from partitions) as partition_Id, Users.Id as user_Id From users");

            DropTable("dbo.PartitionUsers");
        }
        
        public override void Down()
        {
            CreateTable(
                "dbo.PartitionUsers",
                c => new
                    {
                        Partition_Id = c.Int(nullable: false),
                        User_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Partition_Id, t.User_Id });
            
            DropForeignKey("dbo.UserPartitions", "Partition_Id", "dbo.Partitions");
            DropForeignKey("dbo.UserPartitions", "User_Id", "dbo.Users");
            DropIndex("dbo.UserPartitions", new[] { "Partition_Id" });
            DropIndex("dbo.UserPartitions", new[] { "User_Id" });
            DropTable("dbo.UserPartitions");
            CreateIndex("dbo.PartitionUsers", "User_Id");
            CreateIndex("dbo.PartitionUsers", "Partition_Id");
            // Unlike the keys created in Up, these restored keys cascade deletes from Users and
            // Partitions.
            AddForeignKey("dbo.PartitionUsers", "User_Id", "dbo.Users", "Id", cascadeDelete: true);
            AddForeignKey("dbo.PartitionUsers", "Partition_Id", "dbo.Partitions", "Id", cascadeDelete: true);
        }
    }
}
