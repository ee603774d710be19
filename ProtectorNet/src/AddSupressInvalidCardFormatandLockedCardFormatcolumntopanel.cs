/*
 * Entity Framework migration adding two required boolean columns to dbo.HardwarePanels for
 * suppressing unknown and invalid card format events; Down drops them in reverse order.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSupressInvalidCardFormatandLockedCardFormatcolumntopanel : DbMigration
    {
        public override void Up()
        {
            // Default 0 fills existing panel rows, allowing NOT NULL columns on a populated table.
            AddColumn("dbo.HardwarePanels", "SuppressUnknownCardFormatEvents", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            AddColumn("dbo.HardwarePanels", "SuppressInvalidCardFormatEvents", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.HardwarePanels", "SuppressInvalidCardFormatEvents");
            DropColumn("dbo.HardwarePanels", "SuppressUnknownCardFormatEvents");
        }
    }
}
