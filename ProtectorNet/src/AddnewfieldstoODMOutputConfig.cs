/*
 * Adds two non-null boolean settings, GlobalExternalBuzzer and
 * GlobalExternalBuzzerDisableHeldOpen, to dbo.PanelRelayConfigurations; both default to false, so
 * existing configurations hold a defined value.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddnewfieldstoODMOutputConfig : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.PanelRelayConfigurations", "GlobalExternalBuzzer", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            AddColumn("dbo.PanelRelayConfigurations", "GlobalExternalBuzzerDisableHeldOpen", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            // Down removes the columns in reverse order of Up, discarding their stored values.
            DropColumn("dbo.PanelRelayConfigurations", "GlobalExternalBuzzerDisableHeldOpen");
            DropColumn("dbo.PanelRelayConfigurations", "GlobalExternalBuzzer");
        }
    }
}
