using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class MoveAnotherReaderRelationship : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MoveAnotherReaderRelationship));

        string IMigrationMetadata.Id
        {
            get { return "201408251328504_Move Another Reader Relationship"; }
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
            Sql(@"ALTER TABLE [dbo].[Readers] DROP CONSTRAINT [FK_dbo.Readers_dbo.DoorPanels_ParentPanelId]");
            Sql(@"ALTER TABLE [dbo].[Readers] DROP CONSTRAINT [FK_dbo.Readers_dbo.HardwarePanels_ElevatorPanel_Id]");
            Sql(@"ALTER TABLE [dbo].[Readers] DROP CONSTRAINT [FK_dbo.Readers_dbo.HardwarePanels_HardwarePanel_Id]");
            DropForeignKey("dbo.Readers", "HardwarePanel_Id", "dbo.HardwarePanels");
            DropColumn("dbo.Readers", "HardwarePanel_Id");
        }
        
        public override void Down()
        {
        }
    }
}
