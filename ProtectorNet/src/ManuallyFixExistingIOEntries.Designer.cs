namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class ManuallyFixExistingIOEntries : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ManuallyFixExistingIOEntries));
        
        string IMigrationMetadata.Id
        {
            get { return "201506301627129_Manually Fix Existing IO Entries"; }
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
