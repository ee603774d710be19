/*
 * Adds a nullable LDAPPath string column to AccessPrivilegeGroups, and Down drops it again.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddLDAPPathtogroup : DbMigration
    {
        public override void Up()
        {
            // No default is given, so existing groups start with null here.
            AddColumn("dbo.AccessPrivilegeGroups", "LDAPPath", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.AccessPrivilegeGroups", "LDAPPath");
        }
    }
}
