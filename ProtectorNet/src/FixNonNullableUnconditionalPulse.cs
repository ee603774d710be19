/*
 * Re-declares PanelInputConfigurations.UnconditionalPulse with a false default.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class FixNonNullableUnconditionalPulse : DbMigration
    {
        public override void Up()
        {
            // Nullable is again not given; Down is empty, so reverting keeps this definition.
            AlterColumn("dbo.PanelInputConfigurations", "UnconditionalPulse", c => c.Boolean(defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
        }
    }
}
