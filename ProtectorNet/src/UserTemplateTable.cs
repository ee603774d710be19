namespace ProtectorNet {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class UserTemplateTable : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UserTemplateTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201608221423551_UserTemplateTable"; }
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
                "dbo.UserTemplates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 60),
                        Description = c.String(),
                        CreatedOn = c.DateTime(),
                        IsDefault = c.Boolean(nullable: false),
                        AdministratorId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Administrators", t => t.AdministratorId, cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.UserTemplates", "AdministratorId", "dbo.Administrators");
            DropTable("dbo.UserTemplates");
        }
    }
}
