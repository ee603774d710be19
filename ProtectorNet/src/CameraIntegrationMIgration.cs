/*
 * Entity Framework migration that adds camera integration to the schema. Up creates tables for
 * camera integrators, cameras and camera associations, links them to partitions, doors and
 * elevators, and adds a flag column to notifications. Down removes all of this again.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CameraIntegrationMIgration : DbMigration
    {
        public override void Up()
        {
            // Each association belongs to exactly one camera, and deleting that camera cascades to
            // its associations. DoorId and ElevatorId are nullable, so an association can point at
            // a door, an elevator, both or neither. Floor falls back to 1 when an insert omits it.
            CreateTable(
                "dbo.CameraAssociations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FloorButton = c.Boolean(nullable: false),
                        CameraId = c.Int(nullable: false),
                        DoorId = c.Int(),
                        ElevatorId = c.Int(),
                        Floor = c.Int(nullable: false, defaultValue: 1, defaultValueSql: "1"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Cameras", t => t.CameraId, cascadeDelete: true)
                .ForeignKey("dbo.Doors", t => t.DoorId)
                .ForeignKey("dbo.Elevators", t => t.ElevatorId);
            
            // Every camera must have an integrator and a partition. Deleting an integrator
            // cascades to its cameras, and through the association table's cascade on CameraId, to
            // their associations as well. The partition key has no cascade.
            CreateTable(
                "dbo.Cameras",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 255),
                        MjpgString = c.String(maxLength: 512),
                        H264String = c.String(maxLength: 512),
                        ONVIFString = c.String(maxLength: 512),
                        GigassistString = c.String(maxLength: 512),
                        UNIFormUrl = c.String(maxLength: 512),
                        UNIFormUsername = c.String(maxLength: 512),
                        UNIFormPassword = c.String(maxLength: 512),
                        UNIFormICINUsername = c.String(maxLength: 512),
                        UNIFormICINPassword = c.String(maxLength: 512),
                        Disabled = c.Boolean(nullable: false),
                        LastUpdateTime = c.DateTime(),
                        CameraIntegratorSpecificObjectId = c.String(),
                        CameraType = c.Int(nullable: false),
                        CameraIntegratorId = c.Int(nullable: false),
                        PartitionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.CameraIntegrators", t => t.CameraIntegratorId, cascadeDelete: true)
                .ForeignKey("dbo.Partitions", t => t.PartitionId);
            
            // Integrators are scoped to a partition through a foreign key that has no cascade.
            // Port is required, while the address, credentials and configuration text may be null.
            CreateTable(
                "dbo.CameraIntegrators",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 255),
                        IntegratorType = c.Int(nullable: false),
                        Address = c.String(),
                        Username = c.String(),
                        Password = c.String(),
                        Configuration = c.String(),
                        Port = c.Int(nullable: false),
                        PartitionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Partitions", t => t.PartitionId);
            
            // The column is added as non-nullable, so every existing notification row needs a
            // value for it.
            AddColumn("dbo.Notifications", "HadCameraAssociation", c => c.Boolean(nullable: false));
        }
        
        /// <summary>
        /// Every foreign key is dropped before any table is dropped. Otherwise CameraIntegrators,
        /// which Cameras still references, could not be removed ahead of Cameras.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.CameraAssociations", "ElevatorId", "dbo.Elevators");
            DropForeignKey("dbo.CameraAssociations", "DoorId", "dbo.Doors");
            DropForeignKey("dbo.CameraAssociations", "CameraId", "dbo.Cameras");
            DropForeignKey("dbo.Cameras", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.Cameras", "CameraIntegratorId", "dbo.CameraIntegrators");
            DropForeignKey("dbo.CameraIntegrators", "PartitionId", "dbo.Partitions");
            DropColumn("dbo.Notifications", "HadCameraAssociation");
            DropTable("dbo.CameraIntegrators");
            DropTable("dbo.Cameras");
            DropTable("dbo.CameraAssociations");
        }
    }
}
