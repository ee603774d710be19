/*
 * Adds APB reset settings: an hourly value on doors, and a daily flag plus an hourly value on
 * sites; Down removes all three.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddResetAPBonHourcolumntodoorandsite : DbMigration
    {
        public override void Up()
        {
            // Existing rows get 0 or false from the defaults.
            AddColumn("dbo.Doors", "ResetAPBOnHour", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AddColumn("dbo.Sites", "ResetAPBDaily", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            AddColumn("dbo.Sites", "ResetAPBOnHour", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse order of Up.
            DropColumn("dbo.Sites", "ResetAPBOnHour");
            DropColumn("dbo.Sites", "ResetAPBDaily");
            DropColumn("dbo.Doors", "ResetAPBOnHour");
        }
    }
}
