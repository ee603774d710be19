namespace ProtectorNet {
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class AddAdminMonitoringTemplates : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        
        public override void Up() {
            this.CreateTable(
                "dbo.AdministratorMonitoringTemplates",
                c => new 
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TemplateName = c.String(nullable: false),
                        Administrator_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Administrators", t => t.Administrator_Id)
                ;
            
            this.CreateTable(
                "dbo.AdministratorMonitoringTemplateEntries",
                c => new 
                    {
                        NotificationType = c.Int(nullable: false),
                        AdministratorMonitoringTemplateId = c.Int(nullable: false),
                        Enabled = c.Int(nullable: false),
                        ShowImage = c.Boolean(nullable: false),
                        Color = c.String(),
                    })
                .PrimaryKey(t => new { t.NotificationType, t.AdministratorMonitoringTemplateId })
                .ForeignKey("dbo.AdministratorMonitoringTemplates", t => t.AdministratorMonitoringTemplateId, cascadeDelete: true)
                ;
        }
        
        public override void Down() {
            this.DropForeignKey("dbo.AdministratorMonitoringTemplates", "Administrator_Id", "dbo.Administrators");
            this.DropForeignKey("dbo.AdministratorMonitoringTemplateEntries", "AdministratorMonitoringTemplateId", "dbo.AdministratorMonitoringTemplates");
            this.DropTable("dbo.AdministratorMonitoringTemplateEntries");
            this.DropTable("dbo.AdministratorMonitoringTemplates");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "201509282027594_Add Admin Monitoring Templates"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddAdminMonitoringTemplates));
    }
}
