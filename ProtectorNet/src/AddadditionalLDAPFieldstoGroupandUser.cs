/*
 * Adds nullable LDAPId (Guid) and LastSync (DateTime) columns to both AccessPrivilegeGroups and
 * Users, and Down drops all four in reverse order.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddadditionalLDAPFieldstoGroupandUser : DbMigration
    {
        public override void Up()
        {
            // None of these columns has a default, so existing groups and users start with null in
            // both.
            AddColumn("dbo.AccessPrivilegeGroups", "LDAPId", c => c.Guid());
            AddColumn("dbo.AccessPrivilegeGroups", "LastSync", c => c.DateTime());
            AddColumn("dbo.Users", "LDAPId", c => c.Guid());
            AddColumn("dbo.Users", "LastSync", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Users", "LastSync");
            DropColumn("dbo.Users", "LDAPId");
            DropColumn("dbo.AccessPrivilegeGroups", "LastSync");
            DropColumn("dbo.AccessPrivilegeGroups", "LDAPId");
        }
    }
}
