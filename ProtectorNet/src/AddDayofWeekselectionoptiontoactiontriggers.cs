/*
 * Migration adding an integer Days column to ActionPlanTriggers, which Down removes again.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.SqlServer;
using System.Resources;
    
namespace ProtectorNet
{
    public sealed partial class AddDayofWeekselectionoptiontoactiontriggers : DbMigration
    {
        public override void Up()
        {
            // The default of 127 fills existing rows, which a non-nullable column on a populated
            // table requires.
            AddColumn("dbo.ActionPlanTriggers", "Days", c => c.Int(nullable: false, defaultValue: 127));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ActionPlanTriggers", "Days");
        }
    }
}
