namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class AddFloorAsssignmentstoAPG : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddFloorAsssignmentstoAPG));
        
        string IMigrationMetadata.Id
        {
            get { return "201409221256292_Add Floor Asssignments to APG"; }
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
