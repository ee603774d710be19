namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class CleanupAPGtoReaderandFloorMapping : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CleanupAPGtoReaderandFloorMapping));
        
        string IMigrationMetadata.Id
        {
            get { return "201601272028549_Cleanup APG to Reader and Floor Mapping"; }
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
