/*
 * Entity Framework migration that detaches map objects from panels and readers by dropping the
 * PanelId and ReaderId columns and their foreign keys. Down adds them back as nullable.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class RemovePanelsAndReadersFromMaps : DbMigration
    {
        public override void Up()
        {
            // Both keys are removed before either column is dropped.
            DropForeignKey("dbo.MapObjects", "PanelId", "dbo.HardwarePanels");
            DropForeignKey("dbo.MapObjects", "ReaderId", "dbo.Readers");
            DropColumn("dbo.MapObjects", "ReaderId");
            DropColumn("dbo.MapObjects", "PanelId");
        }
        
        public override void Down()
        {
            // Columns are recreated before the keys that reference them.
            AddColumn("dbo.MapObjects", "PanelId", c => c.Int());
            AddColumn("dbo.MapObjects", "ReaderId", c => c.Int());
            AddForeignKey("dbo.MapObjects", "ReaderId", "dbo.Readers", "Id");
            AddForeignKey("dbo.MapObjects", "PanelId", "dbo.HardwarePanels", "Id");
        }
    }
}
