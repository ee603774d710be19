/*
 * Migration adding a nullable integer Interval column to ActionPlanTriggers and dropping it on
 * Down.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.SqlServer;
using System.Resources;
    
namespace ProtectorNet
{
    public sealed partial class AddIntervaltoTrigger : DbMigration
    {
        public override void Up()
        {
            // The column is nullable, so existing triggers keep NULL and need no default.
            AddColumn("dbo.ActionPlanTriggers", "Interval", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ActionPlanTriggers", "Interval");
        }
    }
}
