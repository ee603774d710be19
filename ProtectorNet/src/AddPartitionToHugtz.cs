/*
 * Assigns each holiday user group time zone to a partition by adding PartitionId, backfilling it,
 * then making it required, indexed and a cascading foreign key; Down reverses this.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionToHugtz : DbMigration
    {
        public override void Up()
        {
            // The column starts nullable so that existing rows can take it before the backfill;
            // the later non-nullable alter fails if any row is still null, as when partitions has
            // no rows.
            AddColumn("dbo.HolidayUserGroupTimeZones", "PartitionId", c => c.Int());
            Sql("Update dbo.HolidayUserGroupTimeZones set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.HolidayUserGroupTimeZones", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.HolidayUserGroupTimeZones", "PartitionId");
            AddForeignKey("dbo.HolidayUserGroupTimeZones", "PartitionId", "dbo.Partitions", "Id", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.HolidayUserGroupTimeZones", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.HolidayUserGroupTimeZones", new[] { "PartitionId" });
            DropColumn("dbo.HolidayUserGroupTimeZones", "PartitionId");
        }
    }
}
