namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class AddConflictfieldtouser : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddConflictfieldtouser));
        
        string IMigrationMetadata.Id
        {
            get { return "201602031626375_Add  Conflict field to user"; }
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
