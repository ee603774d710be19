using System.CodeDom.Compiler;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-rc1-20726")]
    public sealed partial class AddPartitionIdToPanels : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPartitionIdToPanels));

        string IMigrationMetadata.Id
        {
            get { return "201310232042324_AddPartitionIdToPanels"; }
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
