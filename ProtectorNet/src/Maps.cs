/*
 * Defines a schema migration that adds map and map-object storage. Up creates dbo.Maps first and
 * then dbo.MapObjects, because each map object must point at a map. Down undoes this in reverse:
 * it drops every foreign key, then the child table, then the parent.
 */
using System.Data.Entity.Migrations;

namespace ProtectorNet
{
    public sealed partial class Maps : DbMigration
    {
        /// <summary>
        /// Maps belong to a partition and a site. Deleting a partition cascades to its maps. The
        /// site key has no cascade, so a site that still has maps cannot be deleted.
        /// </summary>
        public override void Up()
        {
            // RowVersion is a server-generated rowversion marked as a timestamp, so Entity
            // Framework uses it as an optimistic concurrency token on updates.
            CreateTable(
                "dbo.Maps",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 100),
                        Description = c.String(),
                        PartitionId = c.Int(nullable: false),
                        SiteId = c.Int(nullable: false),
                        Width = c.Int(nullable: false),
                        Latitude = c.Double(nullable: false),
                        Flag = c.Boolean(nullable: false),
                        MapDate = c.DateTime(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        CreatedBy = c.Int(nullable: false),
                        ModifiedBy = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Partitions", t => t.PartitionId, cascadeDelete: true)
                .ForeignKey("dbo.Sites", t => t.SiteId);
            
            // Every map object needs a MapId, and deleting that map cascades to its objects. The
            // other ten-odd ids are nullable, so an object may point at any mix of devices, or at
            // none.
            CreateTable(
                "dbo.MapObjects",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        X = c.Int(nullable: false),
                        Y = c.Int(nullable: false),
                        Width = c.Int(nullable: false),
                        Height = c.Int(nullable: false),
                        MapId = c.Int(nullable: false),
                        AreaId = c.Int(),
                        CameraId = c.Int(),
                        DoorId = c.Int(),
                        ElevatorId = c.Int(),
                        InputId = c.Int(),
                        LinkId = c.Int(),
                        OutputId = c.Int(),
                        PanelId = c.Int(),
                        ReaderId = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Areas", t => t.AreaId)
                .ForeignKey("dbo.Cameras", t => t.CameraId)
                .ForeignKey("dbo.Doors", t => t.DoorId)
                .ForeignKey("dbo.Elevators", t => t.ElevatorId)
                .ForeignKey("dbo.PanelInputConfigurations", t => t.InputId)
                .ForeignKey("dbo.Maps", t => t.LinkId)
                .ForeignKey("dbo.PanelRelayConfigurations", t => t.OutputId)
                .ForeignKey("dbo.HardwarePanels", t => t.PanelId)
                .ForeignKey("dbo.Readers", t => t.ReaderId)
                .ForeignKey("dbo.Maps", t => t.MapId, cascadeDelete: true);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Maps", "SiteId", "dbo.Sites");
            DropForeignKey("dbo.Maps", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.MapObjects", "MapId", "dbo.Maps");
            DropForeignKey("dbo.MapObjects", "ReaderId", "dbo.Readers");
            DropForeignKey("dbo.MapObjects", "PanelId", "dbo.HardwarePanels");
            DropForeignKey("dbo.MapObjects", "OutputId", "dbo.PanelRelayConfigurations");
            // LinkId is a second, optional foreign key back to dbo.Maps, with no cascade. A map
            // that other maps' objects link to cannot be deleted until those links are cleared.
            DropForeignKey("dbo.MapObjects", "LinkId", "dbo.Maps");
            DropForeignKey("dbo.MapObjects", "InputId", "dbo.PanelInputConfigurations");
            DropForeignKey("dbo.MapObjects", "ElevatorId", "dbo.Elevators");
            DropForeignKey("dbo.MapObjects", "DoorId", "dbo.Doors");
            DropForeignKey("dbo.MapObjects", "CameraId", "dbo.Cameras");
            DropForeignKey("dbo.MapObjects", "AreaId", "dbo.Areas");
            // MapObjects must be dropped before Maps because it holds both references to Maps.
            DropTable("dbo.MapObjects");
            DropTable("dbo.Maps");
        }
    }
}
