/*
 * Creates the Areas table, where each area has a required name and sort order and belongs to one
 * Site; Down drops the site key before the table.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAreaTable : DbMigration
    {
        public override void Up()
        {
            // With cascadeDelete, deleting a Site also deletes its Areas rows.
            CreateTable(
                "dbo.Areas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false),
                        Description = c.String(),
                        SortOrder = c.Int(nullable: false),
                        SiteId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Sites", t => t.SiteId, cascadeDelete: true);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Areas", "SiteId", "dbo.Sites");
            DropTable("dbo.Areas");
        }
    }
}
