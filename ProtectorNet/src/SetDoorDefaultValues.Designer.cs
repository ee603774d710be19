namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class SetDoorDefaultValues : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SetDoorDefaultValues));
        
        string IMigrationMetadata.Id
        {
            get { return "201703071436373_Set Door Default Values"; }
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
