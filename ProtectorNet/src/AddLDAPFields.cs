/*
 * Entity Framework migration adding two LDAP columns to Customers and an authentication-method
 * column to Administrators; Down drops them in reverse order.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    /// <summary>
    /// Migration for adding LDAP fields.
    /// </summary>
    public partial class AddLDAPFields : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Customers", "EnableLDAP", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            AddColumn("dbo.Customers", "LDAPAddress", c => c.String());
            // The SQL default of 0 gives existing rows a value, since the column is non-nullable.
            AddColumn("dbo.Administrators", "AuthenticationMethod", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Administrators", "AuthenticationMethod");
            DropColumn("dbo.Customers", "LDAPAddress");
            DropColumn("dbo.Customers", "EnableLDAP");
        }
    }
}
