namespace ProtectorNet {
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class UpdateAESKeyLength : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        
        public override void Up() {
            this.AlterColumn("dbo.HardwarePanels", "AesKey", c => c.String(maxLength: 32, unicode: false));
        }
        
        public override void Down() {
            this.AlterColumn("dbo.HardwarePanels", "AesKey", c => c.String(maxLength: 16, unicode: false));
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "201512212043277_Update AES Key Length"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(UpdateAESKeyLength));
    }
}
