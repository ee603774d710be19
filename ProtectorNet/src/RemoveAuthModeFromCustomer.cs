namespace ProtectorNet {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-rc1-20726")]
    public sealed class RemoveAuthModeFromCustomer : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemoveAuthModeFromCustomer));
        
        string IMigrationMetadata.Id
        {
            get { return "201309241313210_RemoveAuthModeFromCustomer"; }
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
            DropColumn("dbo.Customers", "AuthenticationMode");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Customers", "AuthenticationMode", c => c.Byte(nullable: false));
        }
    }
}
