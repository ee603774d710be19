namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class AddadditionalLDAPfieldtouser : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddadditionalLDAPfieldtouser));
        
        string IMigrationMetadata.Id
        {
            get { return "201601142010427_Add additional LDAP field to user"; }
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
