namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class AddIONormallyClosedoptiontoelevator : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddIONormallyClosedoptiontoelevator));
        
        string IMigrationMetadata.Id
        {
            get { return "201601282032277_Add IO NormallyClosed option to elevator"; }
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
