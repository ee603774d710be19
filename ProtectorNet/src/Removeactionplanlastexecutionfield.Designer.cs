using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class Removeactionplanlastexecutionfield : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Removeactionplanlastexecutionfield));
        
        string IMigrationMetadata.Id
        {
            get { return "201609301922225_Remove action plan last execution field"; }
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
