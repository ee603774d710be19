/*
 * Adds a non-null FirmwareOutOfDate flag to HardwarePanels, which the default fills as false for
 * panels already stored; Down drops the column again.
 */
using System;
using System.Data.Entity.Migrations;

namespace ProtectorNet
{
    /// <summary>
    /// Add FW out-of-date flag to panel info
    /// </summary>
    public partial class AddFWversiontopanel2 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.HardwarePanels", "FirmwareOutOfDate", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.HardwarePanels", "FirmwareOutOfDate");
        }
    }
}
