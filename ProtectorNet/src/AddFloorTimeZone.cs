/*
 * Entity Framework migration that adds floor time zones, each owned by a partition, and the time
 * spans recorded under each zone. Up creates both tables with their foreign keys, and Down removes
 * the keys first and then the tables.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;

    public sealed partial class AddFloorTimeZone : DbMigration
    {
        public override void Up()
        {
            // With cascade delete, removing a time zone also deletes all of its spans.
            // UnloadedSince is the only nullable column here.
            CreateTable(
                "dbo.FloorTimeSpans",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Date = c.DateTime(nullable: false),
                        TimePass = c.DateTime(nullable: false),
                        Load = c.Int(nullable: false),
                        Free = c.Int(nullable: false),
                        UnloadedSince = c.DateTime(),
                        WaitTime = c.Int(nullable: false),
                        TimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.FloorTimeZones", t => t.TimeZoneId, cascadeDelete: true);
            
            // Timestamp is a SQL Server rowversion column that the server updates on each row
            // change. Deleting a partition cascades to its zones and from there to their spans.
            CreateTable(
                "dbo.FloorTimeZones",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 60),
                        StartTime = c.String(maxLength: 255),
                        Timestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        UpdateDate = c.DateTime(),
                        PartitionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Partitions", t => t.PartitionId, cascadeDelete: true);
            
        }
        
        public override void Down()
        {
            // Both foreign keys are dropped first because SQL Server refuses to drop a table that
            // a foreign key constraint still references.
            DropForeignKey("dbo.FloorTimeSpans", "TimeZoneId", "dbo.FloorTimeZones");
            DropForeignKey("dbo.FloorTimeZones", "PartitionId", "dbo.Partitions");
            DropTable("dbo.FloorTimeZones");
            DropTable("dbo.FloorTimeSpans");
        }
    }
}
