namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class AddLastLDAPConflictfieldtoadmin : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddLastLDAPConflictfieldtoadmin));
        
        string IMigrationMetadata.Id
        {
            get { return "201602171502219_Add Last LDAP Conflict field to admin"; }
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
            AddColumn("dbo.Administrators", "LastNotifiedAboutLDAPConflict", c => c.DateTime(nullable: true));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Administrators", "LastNotifiedAboutLDAPConflict");
        }
    }
}
