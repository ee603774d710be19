/*
 * Makes HardwarePanels.IntegratedMotionEnabled a non-null boolean that defaults to false, and
 * makes it nullable again on rollback.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PanelColumnrelocate : DbMigration
    {
        public override void Up()
        {
            // Existing nulls are set to 0 first, because changing the column to non-nullable would
            // fail while null rows remain.
            Sql("Update dbo.HardwarePanels set IntegratedMotionEnabled = 0 where IntegratedMotionEnabled is null");

            AlterColumn("dbo.HardwarePanels", "IntegratedMotionEnabled", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            // Rollback keeps the 0 values that Up wrote.
            AlterColumn("dbo.HardwarePanels", "IntegratedMotionEnabled", c => c.Boolean());
        }
    }
}
