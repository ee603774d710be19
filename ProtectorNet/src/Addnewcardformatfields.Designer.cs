namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class Addnewcardformatfields : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Addnewcardformatfields));
        
        string IMigrationMetadata.Id
        {
            get { return "201606301447187_Add new card format fields"; }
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
