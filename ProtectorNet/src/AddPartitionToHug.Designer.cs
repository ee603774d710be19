namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-rc1-20726")]
    public sealed partial class AddPartitionToHug : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPartitionToHug));
        
        string IMigrationMetadata.Id
        {
            get { return "201309231729505_AddPartitionToHug"; }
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
