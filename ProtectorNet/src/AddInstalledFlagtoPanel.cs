/*
 * Adds an Installed flag to HardwarePanels, and Down drops it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddInstalledFlagtoPanel : DbMigration
    {
        public override void Up()
        {
            // The SQL default 1 fills existing rows, so every panel already present counts as
            // installed.
            AddColumn("dbo.HardwarePanels", "Installed", c => c.Boolean(nullable: false, defaultValue: true, defaultValueSql: "1"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.HardwarePanels", "Installed");
        }
    }
}
