namespace ProtectorNet {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-rc1-20726")]
    public sealed class AddPartitionToOTR : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPartitionToOTR));
        
        string IMigrationMetadata.Id
        {
            get { return "201309231854059_AddPartitionToOTR"; }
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
            AddColumn("dbo.OneTimeRunTimeZones", "PartitionId", c => c.Int(nullable: true));
            Sql("Update dbo.OneTimeRunTimeZones set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.OneTimeRunTimeZones", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.OneTimeRunTimeZones", "PartitionId");
            AddForeignKey("dbo.OneTimeRunTimeZones", "PartitionId", "dbo.Partitions", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.OneTimeRunTimeZones", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.OneTimeRunTimeZones", new[] { "PartitionId" });
            DropColumn("dbo.OneTimeRunTimeZones", "PartitionId");
        }
    }
}
