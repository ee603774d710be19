using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class MoveReadersRelationship : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MoveReadersRelationship));

        string IMigrationMetadata.Id
        {
            get { return "201408251321560_Move Readers Relationship"; }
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
            DropForeignKey("dbo.Readers", "ParentPanelId", "dbo.HardwarePanels");
            RenameColumn("dbo.Readers", "ElevatorPanel_Id", "HardwarePanel_Id");
            AddForeignKey("dbo.Readers", "HardwarePanel_Id", "dbo.HardwarePanels", "Id");
            AddForeignKey("dbo.Readers", "ParentPanelId", "dbo.HardwarePanels", "Id", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Readers", "ParentPanelId", "dbo.HardwarePanels");
            DropForeignKey("dbo.Readers", "HardwarePanel_Id", "dbo.HardwarePanels");
            RenameColumn("dbo.Readers", "HardwarePanel_Id", "ElevatorPanel_Id");
            AddForeignKey("dbo.Readers", "ParentPanelId", "dbo.HardwarePanels", "Id");
        }
    }
}
