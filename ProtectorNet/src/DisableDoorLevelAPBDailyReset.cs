/*
 * Removes the door-level ResetAPBDaily and ResetAPBOnHour columns; Down recreates them as
 * non-nullable int and boolean columns.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DisableDoorLevelAPBDailyReset : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Doors", "ResetAPBDaily");
            DropColumn("dbo.Doors", "ResetAPBOnHour");
        }
        
        public override void Down()
        {
            // No default value is given for either recreated column.
            AddColumn("dbo.Doors", "ResetAPBOnHour", c => c.Int(nullable: false));
            AddColumn("dbo.Doors", "ResetAPBDaily", c => c.Boolean(nullable: false));
        }
    }
}
