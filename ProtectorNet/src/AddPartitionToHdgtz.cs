namespace ProtectorNet {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-rc1-20726")]
    public sealed class AddPartitionToHdgtz : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPartitionToHdgtz));
        
        string IMigrationMetadata.Id
        {
            get { return "201309231842163_AddPartitionToHdgtz"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.HolidayDoorGroupTimeZones", "PartitionId", c => c.Int(nullable: true));
            Sql("Update dbo.HolidayDoorGroupTimeZones set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.HolidayDoorGroupTimeZones", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.HolidayDoorGroupTimeZones", "PartitionId");
            AddForeignKey("dbo.HolidayDoorGroupTimeZones", "PartitionId", "dbo.Partitions", "Id");
            DropForeignKey("dbo.HolidayDoorGroupTimeZones", "CustomerId", "dbo.Customers");
            DropIndex("dbo.HolidayDoorGroupTimeZones", new[] { "CustomerId" });
            DropColumn("dbo.HolidayDoorGroupTimeZones", "CustomerId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.HolidayDoorGroupTimeZones", "CustomerId", c => c.Int(nullable: false));
            DropForeignKey("dbo.HolidayDoorGroupTimeZones", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.HolidayDoorGroupTimeZones", new[] { "PartitionId" });
            DropColumn("dbo.HolidayDoorGroupTimeZones", "PartitionId");
            CreateIndex("dbo.HolidayDoorGroupTimeZones", "CustomerId");
            AddForeignKey("dbo.HolidayDoorGroupTimeZones", "CustomerId", "dbo.Customers", "Id");
        }
    }
}
