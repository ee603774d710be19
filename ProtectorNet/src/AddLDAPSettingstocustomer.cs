/*
 * Adds LDAPFQDN and LDAPPollingTime columns to Customers, and Down drops them in reverse order.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddLDAPSettingstocustomer : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Customers", "LDAPFQDN", c => c.String());
            // The column is non-nullable, so existing customers need a value: 10, given both as
            // the model default and as SQL.
            AddColumn("dbo.Customers", "LDAPPollingTime", c => c.Int(nullable: false, defaultValue: 10, defaultValueSql: "10"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Customers", "LDAPPollingTime");
            DropColumn("dbo.Customers", "LDAPFQDN");
        }
    }
}
