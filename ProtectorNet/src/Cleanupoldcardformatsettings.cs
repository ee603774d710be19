/*
 * Removes the four per-panel boolean card format columns after the preceding data migration has
 * folded their values into the site byte columns.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Cleanupoldcardformatsettings : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.HardwarePanels", "Vertex36BitFormat");
            DropColumn("dbo.HardwarePanels", "Indala37BitFormat");
            DropColumn("dbo.HardwarePanels", "Fairway37BitFormat");
            DropColumn("dbo.HardwarePanels", "HID34Bit34C10001Format");
        }
        
        public override void Down()
        {
            // Recreates the four columns as non-nullable booleans, but the values that Up dropped
            // are not restored.
            AddColumn("dbo.HardwarePanels", "HID34Bit34C10001Format", c => c.Boolean(nullable: false));
            AddColumn("dbo.HardwarePanels", "Fairway37BitFormat", c => c.Boolean(nullable: false));
            AddColumn("dbo.HardwarePanels", "Indala37BitFormat", c => c.Boolean(nullable: false));
            AddColumn("dbo.HardwarePanels", "Vertex36BitFormat", c => c.Boolean(nullable: false));
        }
    }
}
