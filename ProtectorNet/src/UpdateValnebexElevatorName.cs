namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class UpdateValnebexElevatorName : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UpdateValnebexElevatorName));
        
        string IMigrationMetadata.Id
        {
            get { return "201607202006030_Update Valnebex Elevator Name"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            Sql("Update PanelModels set Name='VAX-ELV-STR' Where Name='VAX-ELV-ENC8'");
            Sql("Update PanelModels set Name='VAX-IO-STR' Where Name='VAX-IO-ENC8'");
        }
        
        public override void Down()
        {
        }
    }
}
