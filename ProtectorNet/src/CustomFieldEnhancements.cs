namespace ProtectorNet {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class CustomFieldEnhancements : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CustomFieldEnhancements));
        
        string IMigrationMetadata.Id
        {
            get { return "201608041427359_CustomFieldEnhancements"; }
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
                "dbo.UserDescriptionFieldOptions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 256),
                        DescriptionFieldId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.UserDescriptionFields", t => t.DescriptionFieldId, cascadeDelete: true);
            
            AddColumn("dbo.UserDescriptionFields", "Mandatory", c => c.Boolean(nullable: false));
            AddColumn("dbo.UserDescriptionFields", "Type", c => c.Int(nullable: false));
            AddColumn("dbo.UserDescriptionFields", "SortOrder", c => c.Int(nullable: false));
            AddColumn("dbo.UserDescriptionFields", "AppearsInMonitoring", c => c.Boolean(nullable: false));

            // Update the sort order for any user description fields that are not deleted.
            // A variable is incremented for each row of the update, giving each field
            // an increasing sort order.
            Sql(@"DECLARE @order INT SET @order = 0 UPDATE UserDescriptionFields SET @order = SortOrder = @order + 1 WHERE DeletedOn IS NULL");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.UserDescriptionFieldOptions", "DescriptionFieldId", "dbo.UserDescriptionFields");
            DropColumn("dbo.UserDescriptionFields", "AppearsInMonitoring");
            DropColumn("dbo.UserDescriptionFields", "SortOrder");
            DropColumn("dbo.UserDescriptionFields", "Type");
            DropColumn("dbo.UserDescriptionFields", "Mandatory");
            DropTable("dbo.UserDescriptionFieldOptions");
        }
    }
}
