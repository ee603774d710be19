namespace ProtectorNet {
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class ChangesToAdminMonitoringTemplates2 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        
        public override void Up() {
            this.DropForeignKey("dbo.AdministratorMonitoringTemplates", "Administrator_Id", "dbo.Administrators");
            this.RenameColumn(table: "dbo.AdministratorMonitoringTemplates", name: "Administrator_Id", newName: "AdministratorId");
            this.AlterColumn("dbo.AdministratorMonitoringTemplates", "AdministratorId", c => c.Int(nullable: false));
            this.AddForeignKey("dbo.AdministratorMonitoringTemplates", "AdministratorId", "dbo.Administrators", "Id", cascadeDelete: true);
        }
        
        public override void Down() {
            this.DropForeignKey("dbo.AdministratorMonitoringTemplates", "AdministratorId", "dbo.Administrators");
            this.AlterColumn("dbo.AdministratorMonitoringTemplates", "AdministratorId", c => c.Int());
            this.RenameColumn(table: "dbo.AdministratorMonitoringTemplates", name: "AdministratorId", newName: "Administrator_Id");
            this.AddForeignKey("dbo.AdministratorMonitoringTemplates", "Administrator_Id", "dbo.Administrators", "Id");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "201509301823278_Changes To Admin Monitoring Templates2"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(ChangesToAdminMonitoringTemplates2));
    }
}
