/*
 * Adds an UnconditionalPulse flag to PanelInputConfigurations, and Down drops it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddUnconditionalPulsetoIOInputConfig : DbMigration
    {
        public override void Up()
        {
            // Nullable is not given, so the column accepts null even though it has a false
            // default.
            AddColumn("dbo.PanelInputConfigurations", "UnconditionalPulse", c => c.Boolean(defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.PanelInputConfigurations", "UnconditionalPulse");
        }
    }
}
