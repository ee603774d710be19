#pragma warning disable 1591

namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class MakeAPBSiteIDaKey : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MakeAPBSiteIDaKey));
        
        string IMigrationMetadata.Id
        {
            get { return "201604211941321_Make APB SiteID a Key"; }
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
