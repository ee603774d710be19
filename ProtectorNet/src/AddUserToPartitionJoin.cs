namespace ProtectorNet {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-rc1-20726")]
    public sealed class AddUserToPartitionJoin : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddUserToPartitionJoin));
        
        string IMigrationMetadata.Id
        {
            get { return "201309231856556_AddUserToPartitionJoin"; }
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
            CreateTable(
                "dbo.PartitionUsers",
                c => new
                    {
                        Partition_Id = c.Int(nullable: false),
                        User_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Partition_Id, t.User_Id })
                .ForeignKey("dbo.Partitions", t => t.Partition_Id)
                .ForeignKey("dbo.Users", t => t.User_Id)
                .Index(t => t.Partition_Id)
                .Index(t => t.User_Id);
            Sql("INSERT INTO PartitionUsers (partition_Id, User_Id) Select (select top 1 id from partitions) as partition_Id, Users.Id as user_Id From users");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.PartitionUsers", "User_Id", "dbo.Users");
            DropForeignKey("dbo.PartitionUsers", "Partition_Id", "dbo.Partitions");
            DropIndex("dbo.PartitionUsers", new[] { "User_Id" });
            DropIndex("dbo.PartitionUsers", new[] { "Partition_Id" });
            DropTable("dbo.PartitionUsers");
        }
    }
}
