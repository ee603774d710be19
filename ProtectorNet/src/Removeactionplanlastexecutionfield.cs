/*
 * Migration dropping ActionPlans.LastExecution; Down re-adds it as a nullable DateTime.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class Removeactionplanlastexecutionfield : DbMigration
    {
        public override void Up()
        {
            // Stored values are lost, and Down brings the column back empty.
            DropColumn("dbo.ActionPlans", "LastExecution");
        }
        
        public override void Down()
        {
            AddColumn("dbo.ActionPlans", "LastExecution", c => c.DateTime());
        }
    }
}
