/*
 * Adds a required byte column, FirmwareDeviceType, to PanelModels, and drops it again on rollback.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Addfirmwaredevicetypecolumntopanelmodels : DbMigration
    {
        public override void Up()
        {
            // No default value is given here.
            AddColumn("dbo.PanelModels", "FirmwareDeviceType", c => c.Byte(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.PanelModels", "FirmwareDeviceType");
        }
    }
}
