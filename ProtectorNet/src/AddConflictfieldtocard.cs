namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class AddConflictfieldtocard : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddConflictfieldtocard));
        
        string IMigrationMetadata.Id
        {
            get { return "201602191505338_Add Conflict field to card"; }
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
            AddColumn("dbo.Cards", "CardSource", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AddColumn("dbo.Cards", "Conflict", c => c.String());
            DropColumn("dbo.Credentials", "CardSource");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Credentials", "CardSource", c => c.Int(nullable: false));
            DropColumn("dbo.Cards", "Conflict");
            DropColumn("dbo.Cards", "CardSource");
        }
    }
}
