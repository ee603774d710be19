/*
 * Moves three user-side tables from customer links to partition links. It also moves the time zone
 * and holiday group limits from Customers to Partitions. Up drops every affected key and index
 * first, adds the limit columns, rebuilds the partition indexes and keys, and then drops the
 * customer columns. Down restores the customer columns and limits, and rebuilds the partition keys
 * with cascade delete.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveLinksFromCustomerAndAddToPartition : DbMigration
    {
        public override void Up()
        {
            // Keys and indexes on both PartitionId and CustomerId are removed first, so the
            // partition ones can be rebuilt and the customer columns can be dropped.
            DropForeignKey("dbo.HolidayUserGroups", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.HolidayUserGroupTimeZones", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.UserTimeZones", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.HolidayUserGroupTimeZones", "CustomerId", "dbo.Customers");
            DropForeignKey("dbo.HolidayUserGroups", "CustomerId", "dbo.Customers");
            DropForeignKey("dbo.UserTimeZones", "CustomerId", "dbo.Customers");
            DropIndex("dbo.HolidayUserGroups", new[] { "PartitionId" });
            DropIndex("dbo.HolidayUserGroupTimeZones", new[] { "PartitionId" });
            DropIndex("dbo.UserTimeZones", new[] { "PartitionId" });
            DropIndex("dbo.HolidayUserGroupTimeZones", new[] { "CustomerId" });
            DropIndex("dbo.HolidayUserGroups", new[] { "CustomerId" });
            DropIndex("dbo.UserTimeZones", new[] { "CustomerId" });
            // These limit columns get their values from UpdatePartitionMaxValues, whose migration
            // Id sorts later, so it runs after this one.
            AddColumn("dbo.Partitions", "MaxTimeZones", c => c.Int(nullable: false));
            AddColumn("dbo.Partitions", "MaxHolidayGroups", c => c.Int(nullable: false));
            CreateIndex("dbo.HolidayUserGroupTimeZones", "PartitionId");
            CreateIndex("dbo.HolidayUserGroups", "PartitionId");
            CreateIndex("dbo.UserTimeZones", "PartitionId");
            // No cascadeDelete is passed, so it defaults to false. Deleting a partition no longer
            // removes these rows, unlike the keys that Down restores.
            AddForeignKey("dbo.HolidayUserGroupTimeZones", "PartitionId", "dbo.Partitions", "Id");
            AddForeignKey("dbo.HolidayUserGroups", "PartitionId", "dbo.Partitions", "Id");
            AddForeignKey("dbo.UserTimeZones", "PartitionId", "dbo.Partitions", "Id");
            // Customer columns are dropped last, after every key and index that referenced them is
            // gone.
            DropColumn("dbo.Customers", "MaxTimeZones");
            DropColumn("dbo.Customers", "MaxHolidayGroups");
            DropColumn("dbo.HolidayUserGroupTimeZones", "CustomerId");
            DropColumn("dbo.HolidayUserGroups", "CustomerId");
            DropColumn("dbo.UserTimeZones", "CustomerId");
        }
        
        public override void Down()
        {
            // The re-added customer columns do not regain the values that Up dropped.
            AddColumn("dbo.UserTimeZones", "CustomerId", c => c.Int(nullable: false));
            AddColumn("dbo.HolidayUserGroups", "CustomerId", c => c.Int(nullable: false));
            AddColumn("dbo.HolidayUserGroupTimeZones", "CustomerId", c => c.Int(nullable: false));
            AddColumn("dbo.Customers", "MaxHolidayGroups", c => c.Int(nullable: false));
            AddColumn("dbo.Customers", "MaxTimeZones", c => c.Int(nullable: false));
            // The partition keys and indexes are dropped so they can be rebuilt below with cascade
            // delete.
            DropForeignKey("dbo.UserTimeZones", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.HolidayUserGroups", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.HolidayUserGroupTimeZones", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.UserTimeZones", new[] { "PartitionId" });
            DropIndex("dbo.HolidayUserGroups", new[] { "PartitionId" });
            DropIndex("dbo.HolidayUserGroupTimeZones", new[] { "PartitionId" });
            DropColumn("dbo.Partitions", "MaxHolidayGroups");
            DropColumn("dbo.Partitions", "MaxTimeZones");
            CreateIndex("dbo.UserTimeZones", "CustomerId");
            CreateIndex("dbo.HolidayUserGroups", "CustomerId");
            CreateIndex("dbo.HolidayUserGroupTimeZones", "CustomerId");
            // The PartitionId indexes return alongside the restored CustomerId indexes before any
            // keys are added.
            CreateIndex("dbo.UserTimeZones", "PartitionId");
            CreateIndex("dbo.HolidayUserGroupTimeZones", "PartitionId");
            CreateIndex("dbo.HolidayUserGroups", "PartitionId");
            AddForeignKey("dbo.UserTimeZones", "CustomerId", "dbo.Customers", "Id");
            AddForeignKey("dbo.HolidayUserGroups", "CustomerId", "dbo.Customers", "Id");
            AddForeignKey("dbo.HolidayUserGroupTimeZones", "CustomerId", "dbo.Customers", "Id");
            // With cascadeDelete true, deleting a partition also deletes its rows in these three
            // tables.
            AddForeignKey("dbo.UserTimeZones", "PartitionId", "dbo.Partitions", "Id", cascadeDelete: true);
            AddForeignKey("dbo.HolidayUserGroupTimeZones", "PartitionId", "dbo.Partitions", "Id", cascadeDelete: true);
            AddForeignKey("dbo.HolidayUserGroups", "PartitionId", "dbo.Partitions", "Id", cascadeDelete: true);
        }
    }
}
