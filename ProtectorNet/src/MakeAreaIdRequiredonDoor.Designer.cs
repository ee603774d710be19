#pragma warning disable 1591

namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class MakeAreaIdRequiredonDoor : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MakeAreaIdRequiredonDoor));
        
        string IMigrationMetadata.Id
        {
            get { return "201604221609154_Make Area Id Required on Door"; }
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
