/*
 * Creates the APBUserPositions table, one row per user with optional links to an area, customer
 * and site, a required floor number, status flags and timestamps; Down removes it again.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAPBSchema : DbMigration
    {
        public override void Up()
        {
            // UserId is both the primary key and a foreign key to Users, so each user holds at
            // most one row; FloorId is required but has no foreign key.
            CreateTable(
                "dbo.APBUserPositions",
                c => new
                    {
                        UserId = c.Int(nullable: false),
                        AreaId = c.Int(),
                        CustomerId = c.Int(),
                        FloorId = c.Int(nullable: false),
                        SiteId = c.Int(),
                        SiteStatusFlags = c.Int(nullable: false),
                        LastSeenAt = c.DateTime(nullable: false),
                        InvolvedInIncidentUntil = c.DateTime(),
                        EscortedBy = c.Int(),
                    })
                .PrimaryKey(t => t.UserId)
                .ForeignKey("dbo.Areas", t => t.AreaId)
                .ForeignKey("dbo.Customers", t => t.CustomerId)
                .ForeignKey("dbo.Sites", t => t.SiteId)
                .ForeignKey("dbo.Users", t => t.UserId);
        }
        
        public override void Down()
        {
            // The four foreign keys added in Up are dropped first, then the table.
            DropForeignKey("dbo.APBUserPositions", "UserId", "dbo.Users");
            DropForeignKey("dbo.APBUserPositions", "SiteId", "dbo.Sites");
            DropForeignKey("dbo.APBUserPositions", "CustomerId", "dbo.Customers");
            DropForeignKey("dbo.APBUserPositions", "AreaId", "dbo.Areas");
            DropTable("dbo.APBUserPositions");
        }
    }
}
