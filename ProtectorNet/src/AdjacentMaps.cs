/*
 * Entity Framework migration that gives each map six optional links to neighbouring maps: north,
 * east, south, west, above and below. Each link is a nullable integer column with a foreign key
 * back to Maps.Id, and Down removes them all.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AdjacentMaps : DbMigration
    {
        public override void Up()
        {
            // Nullable, so existing maps start with no neighbour and a map can leave any direction
            // empty.
            AddColumn("dbo.Maps", "NorthMapId", c => c.Int());
            AddColumn("dbo.Maps", "EastMapId", c => c.Int());
            AddColumn("dbo.Maps", "SouthMapId", c => c.Int());
            AddColumn("dbo.Maps", "WestMapId", c => c.Int());
            AddColumn("dbo.Maps", "AboveMapId", c => c.Int());
            AddColumn("dbo.Maps", "BelowMapId", c => c.Int());
            // Keys are added only after all six columns exist, and each one points back into Maps
            // itself.
            AddForeignKey("dbo.Maps", "AboveMapId", "dbo.Maps", "Id");
            AddForeignKey("dbo.Maps", "BelowMapId", "dbo.Maps", "Id");
            AddForeignKey("dbo.Maps", "EastMapId", "dbo.Maps", "Id");
            AddForeignKey("dbo.Maps", "NorthMapId", "dbo.Maps", "Id");
            AddForeignKey("dbo.Maps", "SouthMapId", "dbo.Maps", "Id");
            AddForeignKey("dbo.Maps", "WestMapId", "dbo.Maps", "Id");
        }
        
        public override void Down()
        {
            // Each key is dropped before its column, because a column still used by a constraint
            // cannot be dropped.
            DropForeignKey("dbo.Maps", "WestMapId", "dbo.Maps");
            DropForeignKey("dbo.Maps", "SouthMapId", "dbo.Maps");
            DropForeignKey("dbo.Maps", "NorthMapId", "dbo.Maps");
            DropForeignKey("dbo.Maps", "EastMapId", "dbo.Maps");
            DropForeignKey("dbo.Maps", "BelowMapId", "dbo.Maps");
            DropForeignKey("dbo.Maps", "AboveMapId", "dbo.Maps");
            DropColumn("dbo.Maps", "BelowMapId");
            DropColumn("dbo.Maps", "AboveMapId");
            DropColumn("dbo.Maps", "WestMapId");
            DropColumn("dbo.Maps", "SouthMapId");
            DropColumn("dbo.Maps", "EastMapId");
            DropColumn("dbo.Maps", "NorthMapId");
        }
    }
}
