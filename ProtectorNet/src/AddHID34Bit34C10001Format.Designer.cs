using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddHID34Bit34C10001Format : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddHID34Bit34C10001Format));
        
        string IMigrationMetadata.Id
        {
            get { return "201606301302494_Add HID 34Bit 34C10001 Format"; }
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
