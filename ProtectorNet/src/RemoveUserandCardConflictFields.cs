namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class RemoveUserandCardConflictFields : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            DropColumn("dbo.Users", "Conflict");
            DropColumn("dbo.Cards", "Conflict");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Cards", "Conflict", c => c.String());
            AddColumn("dbo.Users", "Conflict", c => c.String());
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201603091706356_Remove User and Card Conflict Fields"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(RemoveUserandCardConflictFields));
    }
}
