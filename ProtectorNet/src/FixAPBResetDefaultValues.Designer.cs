using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class FixAPBResetDefaultValues : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(FixAPBResetDefaultValues));
        
        string IMigrationMetadata.Id
        {
            get { return "201412172154404_FixAPBResetDefaultValues"; }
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
