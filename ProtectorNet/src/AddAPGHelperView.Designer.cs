namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class AddAPGHelperView : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddAPGHelperView));
        
        string IMigrationMetadata.Id
        {
            get { return "201602011556126_Add APG Helper View"; }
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
