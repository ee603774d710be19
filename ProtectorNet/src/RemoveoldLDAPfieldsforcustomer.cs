/*
 * Drops the EnableLDAP and LDAPAddress columns from Customers, and Down recreates both, in reverse
 * order, as non-nullable columns.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class RemoveoldLDAPfieldsforcustomer : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Customers", "EnableLDAP");
            DropColumn("dbo.Customers", "LDAPAddress");
        }
        
        /// <summary>
        /// Only the column shapes are rebuilt here, not the values they held before Up ran.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Customers", "LDAPAddress", c => c.String(nullable: false));
            AddColumn("dbo.Customers", "EnableLDAP", c => c.Boolean(nullable: false));
        }
    }
}
