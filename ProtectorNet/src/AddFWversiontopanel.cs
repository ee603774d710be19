/*
 * Adds two nullable columns to HardwarePanels, a firmware version string and a last connect time,
 * so existing panels start with nulls; Down drops them in reverse order.
 */
using System;
using System.Data.Entity.Migrations;

namespace ProtectorNet
{
    /// <summary>
    /// Add FW version to panel info
    /// </summary>
    public partial class AddFWversiontopanel : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.HardwarePanels", "LastFirmwareVersion", c => c.String());            
            AddColumn("dbo.HardwarePanels", "LastConnectDate", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.HardwarePanels", "LastConnectDate");
            DropColumn("dbo.HardwarePanels", "LastFirmwareVersion");
        }
    }
}
