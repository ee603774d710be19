/*
 * Moves per-customer LDAP credential settings out of columns on Customers into a separate
 * LDAPCredentialConfigurationItems table, so a customer can have several configuration rows. Up
 * creates the table and then drops the old columns; Down re-adds those columns and then removes
 * the table.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSupportformultipleldapcredentialconfigurations : DbMigration
    {
        public override void Up()
        {
            // CustomerId is required and cascade-deletes, so deleting a customer also removes its
            // configuration rows; SiteCodeField is the only nullable integer column.
            CreateTable("dbo.LDAPCredentialConfigurationItems",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        CredentialMethod = c.Int(nullable: false),
                        SiteCodeField = c.Int(),
                        CardNumberField = c.String(maxLength: 255),
                        PinNumberField = c.String(maxLength: 255),
                        PinNumberSearch = c.String(maxLength: 255),
                        LDAPFieldId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Customers", t => t.CustomerId, cascadeDelete: true);
            
            // The column values are not copied into the new table before these columns are
            // dropped.
            DropColumn("dbo.Customers", "LDAPCredentialMethod");
            DropColumn("dbo.Customers", "LDAPFixedSiteCode");
            DropColumn("dbo.Customers", "LDAPSiteCodeField");
            DropColumn("dbo.Customers", "LDAPCardNumberField");
            DropColumn("dbo.Customers", "LDAPPinNumberField");
        }
        
        public override void Down()
        {
            // The columns come back with their old types, including LDAPSiteCodeField as a string,
            // but without any of their earlier data.
            AddColumn("dbo.Customers", "LDAPPinNumberField", c => c.String(maxLength: 255));
            AddColumn("dbo.Customers", "LDAPCardNumberField", c => c.String(maxLength: 255));
            AddColumn("dbo.Customers", "LDAPSiteCodeField", c => c.String(maxLength: 255));
            AddColumn("dbo.Customers", "LDAPFixedSiteCode", c => c.Int());
            AddColumn("dbo.Customers", "LDAPCredentialMethod", c => c.Int(nullable: false));
            DropForeignKey("dbo.LDAPCredentialConfigurationItems", "CustomerId", "dbo.Customers");
            DropTable("dbo.LDAPCredentialConfigurationItems");
        }
    }
}
