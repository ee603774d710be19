/*
 * Adds LoginAttempts (int) and LastLoginAttempt (datetime) columns to dbo.Administrators, and Down
 * drops them in the reverse order.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddFieldstoAdmin : DbMigration
    {
        public override void Up()
        {
            // Both columns are nullable, so existing administrator rows receive NULL.
            AddColumn("dbo.Administrators", "LoginAttempts", c => c.Int());
            AddColumn("dbo.Administrators", "LastLoginAttempt", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Administrators", "LastLoginAttempt");
            DropColumn("dbo.Administrators", "LoginAttempts");
        }
    }
}
