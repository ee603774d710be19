/*
 * Adds RelayPulseTime and InputWaitTime integer columns to dbo.Elevators, and Down drops them in
 * the reverse order.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddRelayPulseTimeandInputWaitTime : DbMigration
    {
        public override void Up()
        {
            // The columns are non-nullable, so the defaults fill existing rows: 200 and 3000.
            AddColumn("dbo.Elevators", "RelayPulseTime", c => c.Int(nullable: false, defaultValue: 200));
            AddColumn("dbo.Elevators", "InputWaitTime", c => c.Int(nullable: false, defaultValue: 3000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Elevators", "InputWaitTime");
            DropColumn("dbo.Elevators", "RelayPulseTime");
        }
    }
}
