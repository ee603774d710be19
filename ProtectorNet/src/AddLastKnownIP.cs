namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddLastKnownIP : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddLastKnownIP));
        
        string IMigrationMetadata.Id
        {
            get { return "201607041336426_Add Last Known IP"; }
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
            AddColumn("dbo.CameraIntegrators", "PlaybackSync", c => c.Int(nullable: false));
            AddColumn("dbo.HardwarePanels", "LastKnownIPAddress", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.HardwarePanels", "LastKnownIPAddress");
            DropColumn("dbo.CameraIntegrators", "PlaybackSync");
        }
    }
}
