/*
 * Adds a nullable LDAPGroupRootOU string column to Customers, and Down removes it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddRootOUToCustomer : DbMigration
    {
        public override void Up()
        {
            // No default is given, so existing customers get null.
            AddColumn("dbo.Customers", "LDAPGroupRootOU", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Customers", "LDAPGroupRootOU");
        }
    }
}
