/*
 * Adds a Disabled flag to ActionPlanTriggers, and Down drops it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDisableFlagtoTrigger : DbMigration
    {
        public override void Up()
        {
            // The SQL default 0 lets the non-nullable column be added to existing rows, which all
            // start enabled.
            AddColumn("dbo.ActionPlanTriggers", "Disabled", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ActionPlanTriggers", "Disabled");
        }
    }
}
