namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class AddLDAPConflictsTable : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.LDAPConflicts",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Conflict = c.Int(nullable: false),
                        UserId = c.Int(nullable: false),
                        CardCode = c.String(maxLength: 16),
                        CardSiteCode = c.Int(),
                        ClearPin = c.String(maxLength: 16),
                        CardFlags = c.Int(),
                        LDAPFullName = c.String(maxLength: 64),
                        LDAPEmployeeId = c.String(maxLength: 32),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Users", t => t.UserId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.LDAPConflicts", "UserId", "dbo.Users");
            DropTable("dbo.LDAPConflicts");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201603091613207_Add LDAP Conflicts Table"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddLDAPConflictsTable));
    }
}
