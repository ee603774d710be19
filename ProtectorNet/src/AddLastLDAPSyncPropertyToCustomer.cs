/*
 * Adds a nullable LastLDAPSync timestamp to dbo.Customers, so existing customers start with null;
 * downgrade drops it and its values.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddLastLDAPSyncPropertyToCustomer : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Customers", "LastLDAPSync", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Customers", "LastLDAPSync");
        }
    }
}
