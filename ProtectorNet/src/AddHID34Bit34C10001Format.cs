/*
 * Adds a non-nullable HID34Bit34C10001Format flag to hardware panels, and Down drops it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddHID34Bit34C10001Format : DbMigration
    {
        public override void Up()
        {
            // Existing panel rows receive false through the default of 0.
            AddColumn("dbo.HardwarePanels", "HID34Bit34C10001Format", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.HardwarePanels", "HID34Bit34C10001Format");
        }
    }
}
