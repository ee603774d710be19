using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class Removedexcesscolumns : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Removedexcesscolumns));

        string IMigrationMetadata.Id
        {
            get { return "201408191842169_Removed excess columns"; }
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
            DropColumn("dbo.Elevators", "StartingFloorNumber");
            DropColumn("dbo.Elevators", "NumberOfFloors");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Elevators", "NumberOfFloors", c => c.Int(nullable: false));
            AddColumn("dbo.Elevators", "StartingFloorNumber", c => c.Int(nullable: false));
        }
    }
}
