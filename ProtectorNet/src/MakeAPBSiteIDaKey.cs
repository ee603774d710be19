/*
 * Widens the APBUserPositions primary key from UserId alone to the pair UserId and SiteId, so a
 * user may hold one row per site; Down restores the single-column key.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class MakeAPBSiteIDaKey : DbMigration
    {
        public override void Up()
        {
            // SiteId must become non-nullable to join the key, so Up fails if any row has a null
            // SiteId.
            DropForeignKey("dbo.APBUserPositions", "SiteId", "dbo.Sites");
            DropForeignKey("dbo.APBUserPositions", "UserId", "dbo.Users");
            DropPrimaryKey("dbo.APBUserPositions");
            AlterColumn("dbo.APBUserPositions", "SiteId", c => c.Int(nullable: false));
            AddPrimaryKey("dbo.APBUserPositions", new[] { "UserId", "SiteId" });
            AddForeignKey("dbo.APBUserPositions", "SiteId", "dbo.Sites", "Id");
            AddForeignKey("dbo.APBUserPositions", "UserId", "dbo.Users", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.APBUserPositions", "UserId", "dbo.Users");
            DropForeignKey("dbo.APBUserPositions", "SiteId", "dbo.Sites");
            // Down fails if any user has rows for two sites, since UserId alone must be unique
            // again.
            DropPrimaryKey("dbo.APBUserPositions");
            AlterColumn("dbo.APBUserPositions", "SiteId", c => c.Int());
            AddPrimaryKey("dbo.APBUserPositions", "UserId");
            AddForeignKey("dbo.APBUserPositions", "UserId", "dbo.Users", "Id");
            AddForeignKey("dbo.APBUserPositions", "SiteId", "dbo.Sites", "Id");
        }
    }
}
