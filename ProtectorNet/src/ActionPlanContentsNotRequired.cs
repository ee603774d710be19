/*
 * Migration that makes ActionPlans.Contents nullable in Up and restores the NOT NULL constraint in
 * Down.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.SqlServer;
using System.Resources;
    
namespace ProtectorNet
{
    public sealed partial class ActionPlanContentsNotRequired : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ActionPlans", "Contents", c => c.String());
        }
        
        public override void Down()
        {
            // This fails if any row holds NULL in Contents by then.
            AlterColumn("dbo.ActionPlans", "Contents", c => c.String(nullable: false));
        }
    }
}
