namespace ProtectorNet {
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class AddAdditionalLicenseNotifyOptionstoCustomers : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        
        public override void Up() {
            this.AddColumn("dbo.Customers", "NotifyDealerOfLicenseExpiry", c => c.Boolean(nullable: false, defaultValue: true, defaultValueSql: "1"));
            this.AddColumn("dbo.Customers", "NotifySystemAdminOfLicenseExpiry", c => c.Boolean(nullable: false, defaultValue: true, defaultValueSql: "1"));
        }
        
        public override void Down() {
            this.DropColumn("dbo.Customers", "NotifySystemAdminOfLicenseExpiry");
            this.DropColumn("dbo.Customers", "NotifyDealerOfLicenseExpiry");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "201510191621034_Add Additional License Notify Options to Customers"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddAdditionalLicenseNotifyOptionstoCustomers));
    }
}
