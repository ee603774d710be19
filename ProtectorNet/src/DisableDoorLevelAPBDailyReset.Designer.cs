using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class DisableDoorLevelAPBDailyReset : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(DisableDoorLevelAPBDailyReset));
        
        string IMigrationMetadata.Id
        {
            get { return "201606211944366_Disable Door Level APB Daily Reset"; }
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
