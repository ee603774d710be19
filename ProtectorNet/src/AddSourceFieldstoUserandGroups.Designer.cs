namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class AddSourceFieldstoUserandGroups : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddSourceFieldstoUserandGroups));
        
        string IMigrationMetadata.Id
        {
            get { return "201601121742493_Add Source Fields to User and Groups"; }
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
