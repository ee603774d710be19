/*
 * Adds a nullable DeletedOn datetime column to dbo.Partitions on Up; Down drops the column and its
 * values.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class MakePartitionSoftDeleteable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Partitions", "DeletedOn", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Partitions", "DeletedOn");
        }
    }
}
