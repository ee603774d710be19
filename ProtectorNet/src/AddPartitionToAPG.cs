namespace ProtectorNet {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-rc1-20726")]
    public sealed class AddPartitionToAPG : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPartitionToAPG));
        
        string IMigrationMetadata.Id
        {
            get { return "201309231845334_AddPartitionToAPG"; }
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
            AddColumn("dbo.AccessPrivilegeGroups", "PartitionId", c => c.Int(nullable: true));
            Sql("Update dbo.AccessPrivilegeGroups set partitionId=pid.id FROM (select top 1 id from partitions)pid");
            AlterColumn("dbo.AccessPrivilegeGroups", "PartitionId", c => c.Int(nullable: false));
            CreateIndex("dbo.AccessPrivilegeGroups", "PartitionId");
            AddForeignKey("dbo.AccessPrivilegeGroups", "PartitionId", "dbo.Partitions", "Id");
            DropForeignKey("dbo.AccessPrivilegeGroups", "CustomerId", "dbo.Customers");
            DropIndex("dbo.AccessPrivilegeGroups", new[] { "CustomerId" });
            DropColumn("dbo.AccessPrivilegeGroups", "CustomerId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.AccessPrivilegeGroups", "CustomerId", c => c.Int(nullable: false));
            DropForeignKey("dbo.AccessPrivilegeGroups", "PartitionId", "dbo.Partitions");
            DropIndex("dbo.AccessPrivilegeGroups", new[] { "PartitionId" });
            DropColumn("dbo.AccessPrivilegeGroups", "PartitionId");
            CreateIndex("dbo.AccessPrivilegeGroups", "CustomerId");
            AddForeignKey("dbo.AccessPrivilegeGroups", "CustomerId", "dbo.Customers", "Id");
        }
    }
}
