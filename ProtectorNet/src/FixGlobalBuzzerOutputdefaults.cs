namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class FixGlobalBuzzerOutputdefaults : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(FixGlobalBuzzerOutputdefaults));
        
        string IMigrationMetadata.Id
        {
            get { return "201602221842263_Fix Global Buzzer Output defaults"; }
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
            AlterColumn("dbo.PanelRelayConfigurations", "GlobalExternalBuzzer", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            AlterColumn("dbo.PanelRelayConfigurations", "GlobalExternalBuzzerDisableHeldOpen", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.PanelRelayConfigurations", "GlobalExternalBuzzerDisableHeldOpen", c => c.Boolean());
            AlterColumn("dbo.PanelRelayConfigurations", "GlobalExternalBuzzer", c => c.Boolean());
        }
    }
}
