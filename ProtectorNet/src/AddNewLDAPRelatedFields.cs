namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class AddNewLDAPRelatedFields : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddNewLDAPRelatedFields));
        
        string IMigrationMetadata.Id
        {
            get { return "201602191404523_Add New LDAP Related Fields"; }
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
            AddColumn("dbo.Customers", "LDAPSiteCodeField", c => c.String(maxLength: 255));
            AddColumn("dbo.Customers", "LDAPCardNumberField", c => c.String(maxLength: 255));
            AddColumn("dbo.Customers", "LDAPPinNumberField", c => c.String(maxLength: 255));
            AddColumn("dbo.Credentials", "CardSource", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AddColumn("dbo.UserDescriptionFields", "MappedToLDAPField", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.UserDescriptionFields", "MappedToLDAPField");
            DropColumn("dbo.Credentials", "CardSource");
            DropColumn("dbo.Customers", "LDAPPinNumberField");
            DropColumn("dbo.Customers", "LDAPCardNumberField");
            DropColumn("dbo.Customers", "LDAPSiteCodeField");
        }
    }
}
