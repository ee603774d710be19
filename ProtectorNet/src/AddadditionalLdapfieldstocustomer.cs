namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class AddadditionalLdapfieldstocustomer : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddadditionalLdapfieldstocustomer));
        
        string IMigrationMetadata.Id
        {
            get { return "201602172140367_Add additional Ldap fields to customer"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.Customers", "AllowLDAPAuthentication", c => c.Boolean(nullable: false, defaultValue: true, defaultValueSql: "1"));
            AddColumn("dbo.Customers", "AllowLDAPGroupSync", c => c.Boolean(nullable: false, defaultValue: true, defaultValueSql: "1"));
            AddColumn("dbo.Customers", "AllowLDAPCustomFieldSync", c => c.Boolean(nullable: false, defaultValue: true, defaultValueSql: "1"));
            AddColumn("dbo.Customers", "LDAPCredentialMethod", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AddColumn("dbo.Customers", "LDAPFixedSiteCode", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Customers", "LDAPFixedSiteCode");
            DropColumn("dbo.Customers", "LDAPCredentialMethod");
            DropColumn("dbo.Customers", "AllowLDAPCustomFieldSync");
            DropColumn("dbo.Customers", "AllowLDAPGroupSync");
            DropColumn("dbo.Customers", "AllowLDAPAuthentication");
        }
    }
}
