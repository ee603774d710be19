namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class RenameReporting_AlertsPriv : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RenameReporting_AlertsPriv));
        
        string IMigrationMetadata.Id
        {
            get { return "201612011758198_Rename Reporting_Alerts Priv"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
