/*
 * Adds a nullable LDAPPath string column to Users, and Down drops it again.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddadditionalLDAPfieldtouser : DbMigration
    {
        public override void Up()
        {
            // No default is given, so existing users get null.
            AddColumn("dbo.Users", "LDAPPath", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Users", "LDAPPath");
        }
    }
}
