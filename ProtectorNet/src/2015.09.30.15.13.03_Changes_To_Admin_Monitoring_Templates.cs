namespace ProtectorNet {
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class ChangesToAdminMonitoringTemplates : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        
        public override void Up() {
            this.AlterColumn("dbo.AdministratorMonitoringTemplateEntries", "ShowImage", c => c.Int(nullable: false));
            this.DropColumn("dbo.AdministratorMonitoringTemplateEntries", "Color");
        }
        
        public override void Down() {
            this.AddColumn("dbo.AdministratorMonitoringTemplateEntries", "Color", c => c.String());
            this.AlterColumn("dbo.AdministratorMonitoringTemplateEntries", "ShowImage", c => c.Boolean(nullable: false));
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "201509301513038_Changes To Admin Monitoring Templates"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(ChangesToAdminMonitoringTemplates));
    }
}
