using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddResetAPBonHourcolumntodoorandsite : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddResetAPBonHourcolumntodoorandsite));
        
        string IMigrationMetadata.Id
        {
            get { return "201606201405177_Add Reset APB on Hour column to door and site"; }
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
