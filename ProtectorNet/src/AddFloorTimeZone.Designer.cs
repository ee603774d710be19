namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class AddFloorTimeZone : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddFloorTimeZone));
        
        string IMigrationMetadata.Id
        {
            get { return "201408081335045_Add Floor Time Zone"; }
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
