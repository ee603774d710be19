/*
 * Entity Framework migration that switches map objects from a link to Elevators to a nullable link
 * to Floors, and drops the Floor, Scale and ScaleToFit columns from Maps. Down restores the
 * columns and the elevator key.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MapFloorChanges : DbMigration
    {
        public override void Up()
        {
            // The elevator key goes first, so its column can be dropped at the end.
            DropForeignKey("dbo.MapObjects", "ElevatorId", "dbo.Elevators");
            AddColumn("dbo.MapObjects", "FloorId", c => c.Int());
            AddForeignKey("dbo.MapObjects", "FloorId", "dbo.Floors", "Id");
            DropColumn("dbo.Maps", "Floor");
            DropColumn("dbo.Maps", "Scale");
            DropColumn("dbo.Maps", "ScaleToFit");
            DropColumn("dbo.MapObjects", "ElevatorId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MapObjects", "ElevatorId", c => c.Int());
            AddColumn("dbo.Maps", "ScaleToFit", c => c.Boolean(nullable: false));
            AddColumn("dbo.Maps", "Scale", c => c.Double(nullable: false));
            AddColumn("dbo.Maps", "Floor", c => c.Int(nullable: false));
            DropForeignKey("dbo.MapObjects", "FloorId", "dbo.Floors");
            DropColumn("dbo.MapObjects", "FloorId");
            // The elevator key is recreated last, once its column exists again.
            AddForeignKey("dbo.MapObjects", "ElevatorId", "dbo.Elevators", "Id");
        }
    }
}
