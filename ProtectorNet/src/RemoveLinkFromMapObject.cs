/*
 * Entity Framework migration that removes the LinkId column and its foreign key to Maps from
 * MapObjects. Down restores both as nullable.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveLinkFromMapObject : DbMigration
    {
        public override void Up()
        {
            // The key must be dropped before the column it constrains.
            DropForeignKey("dbo.MapObjects", "LinkId", "dbo.Maps");
            DropColumn("dbo.MapObjects", "LinkId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MapObjects", "LinkId", c => c.Int());
            AddForeignKey("dbo.MapObjects", "LinkId", "dbo.Maps", "Id");
        }
    }
}
