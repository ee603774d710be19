namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RemoveWIFIPanelSupport : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemoveWIFIPanelSupport));
        
        string IMigrationMetadata.Id
        {
            get { return "201607151236555_Remove WIFI Panel Support"; }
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
            Sql(@"Update dbo.HardwarePanels
                    set PanelModelId = (SELECT Id from PanelModels where Name='POE-ODM-M')
                    where PanelModelId = (SELECT Id from PanelModels where Name='POE-ODM-MW')");
            Sql(@"Update dbo.HardwarePanels
                    set PanelModelId = (SELECT Id from PanelModels where Name='POE-ODM-X')
                    where PanelModelId = (SELECT Id from PanelModels where Name='POE-ODM-XW')");
            Sql("Delete from PanelModels where name in ('POE-ODM-XW','POE-ODM-MW')");
        }
        
        public override void Down()
        {
        }
    }
}
