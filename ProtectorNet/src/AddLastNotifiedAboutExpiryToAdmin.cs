/*
 * Adds a nullable LastNotifiedAboutExpiry date and time to Administrators, so existing rows start
 * as null; Down drops it.
 */
using System;
using System.Data.Entity.Migrations;

namespace ProtectorNet
{
    public partial class AddLastNotifiedAboutExpiryToAdmin : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Administrators", "LastNotifiedAboutExpiry", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Administrators", "LastNotifiedAboutExpiry");
        }
    }
}
