/*
 * Adds a TimeZone text column to ActionPlanTriggers, and Down drops it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTriggerTimezone : DbMigration
    {
        public override void Up()
        {
            // No length or nullability is given, so existing triggers simply hold no time zone.
            AddColumn("dbo.ActionPlanTriggers", "TimeZone", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ActionPlanTriggers", "TimeZone");
        }
    }
}
