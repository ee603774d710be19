namespace ProtectorNet {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-rc1-20726")]
    public sealed class AddPartitionToHoliday : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPartitionToHoliday));
        
        string IMigrationMetadata.Id
        {
            get { return "201309231838405_AddPartitionToHoliday"; }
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
            AddColumn("dbo.Holidays", "PartitionId", c => c.Int(nullable: true));
            Sql("Update dbo.Holidays set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.Holidays", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.Holidays", "PartitionId");
            AddForeignKey("dbo.Holidays", "PartitionId", "dbo.Partitions", "Id");
            DropForeignKey("dbo.Holidays", "CustomerId", "dbo.Customers");
            DropIndex("dbo.Holidays", new[] { "CustomerId" });
            DropColumn("dbo.Holidays", "CustomerId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Holidays", "CustomerId", c => c.Int(nullable: false));
            DropForeignKey("dbo.Holidays", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.Holidays", new[] { "PartitionId" });
            DropColumn("dbo.Holidays", "PartitionId");
            CreateIndex("dbo.Holidays", "CustomerId");
            AddForeignKey("dbo.Holidays", "CustomerId", "dbo.Customers", "Id");
        }
    }
}
