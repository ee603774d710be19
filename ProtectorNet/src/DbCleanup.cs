/*
 * Removes the security-group, security-permission and area schema from the database and, through
 * Down, puts back its empty tables, indexes and foreign keys. Entity Framework migrations call Up
 * when moving forward past this migration and Down when rolling back over it. The partial class in
 * the designer file gives the migration its identifier and the stored model target. Every
 * operation is declarative, so the order of the calls is the order of the schema changes the
 * migrator produces.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DbCleanup : DbMigration
    {
        /// <summary>
        /// Steps run in dependency order: constraints, then indexes, then columns, then tables.
        /// </summary>
        public override void Up()
        {
            // Foreign keys come off first because a referenced table or a constrained column can't
            // be dropped while a constraint still points at it. Once these fourteen keys are gone,
            // the five tables below no longer depend on each other and can be dropped in any
            // order.
            DropForeignKey("dbo.SecurityPermissions", "DoorPanel_Id", "dbo.HardwarePanels");
            DropForeignKey("dbo.SecurityPermissions", "Area_Id", "dbo.Areas");
            DropForeignKey("dbo.SecurityPermissions", "Door_Id", "dbo.Doors");
            DropForeignKey("dbo.SecurityPermissions", "Reader_Id", "dbo.Readers");
            DropForeignKey("dbo.SecurityPermissions", "CommunicationServer_Id", "dbo.CommunicationServers");
            DropForeignKey("dbo.SecurityPermissions", "Site_Id", "dbo.Sites");
            DropForeignKey("dbo.SecurityPermissions", "CustomerId", "dbo.Customers");
            DropForeignKey("dbo.SecurityGroups", "CustomerId", "dbo.Customers");
            DropForeignKey("dbo.Doors", "AreaId", "dbo.Areas");
            DropForeignKey("dbo.Areas", "CustomerId", "dbo.Customers");
            DropForeignKey("dbo.SecurityGroupSecurityPermissions", "SecurityGroup_Id", "dbo.SecurityGroups");
            DropForeignKey("dbo.SecurityGroupSecurityPermissions", "SecurityPermission_Id", "dbo.SecurityPermissions");
            DropForeignKey("dbo.AdministratorSecurityGroups", "Administrator_Id", "dbo.Administrators");
            DropForeignKey("dbo.AdministratorSecurityGroups", "SecurityGroup_Id", "dbo.SecurityGroups");
            // Each index dropped here sits on a foreign-key column named just above. The index on
            // Doors.AreaId has to go before that column is dropped further down.
            DropIndex("dbo.SecurityPermissions", new[] { "DoorPanel_Id" });
            DropIndex("dbo.SecurityPermissions", new[] { "Area_Id" });
            DropIndex("dbo.SecurityPermissions", new[] { "Door_Id" });
            DropIndex("dbo.SecurityPermissions", new[] { "Reader_Id" });
            DropIndex("dbo.SecurityPermissions", new[] { "CommunicationServer_Id" });
            DropIndex("dbo.SecurityPermissions", new[] { "Site_Id" });
            DropIndex("dbo.SecurityPermissions", new[] { "CustomerId" });
            DropIndex("dbo.SecurityGroups", new[] { "CustomerId" });
            DropIndex("dbo.Doors", new[] { "AreaId" });
            DropIndex("dbo.Areas", new[] { "CustomerId" });
            DropIndex("dbo.SecurityGroupSecurityPermissions", new[] { "SecurityGroup_Id" });
            DropIndex("dbo.SecurityGroupSecurityPermissions", new[] { "SecurityPermission_Id" });
            DropIndex("dbo.AdministratorSecurityGroups", new[] { "Administrator_Id" });
            DropIndex("dbo.AdministratorSecurityGroups", new[] { "SecurityGroup_Id" });
            // Makes NotificationType an identity column, so the database generates its values.
            // Down turns it back into a plain non-null int.
            AlterColumn("dbo.DefaultNotificationSettings", "NotificationType", c => c.Int(nullable: false, identity: true));
            // The only column removed from a table that survives, since Doors itself stays. Any
            // area assignment stored on doors is lost.
            DropColumn("dbo.Doors", "AreaId");
            // Dropping the tables discards their rows, and Down doesn't bring that data back.
            DropTable("dbo.SecurityPermissions");
            DropTable("dbo.SecurityGroups");
            DropTable("dbo.Areas");
            DropTable("dbo.SecurityGroupSecurityPermissions");
            DropTable("dbo.AdministratorSecurityGroups");
        }
        
        /// <summary>
        /// Rebuilds the schema in reverse dependency order. Tables are created with only their
        /// primary keys, then the Doors column is added, then indexes, and last the foreign keys,
        /// once every referenced table exists.
        /// </summary>
        public override void Down()
        {
            // Both join tables use a composite primary key over their two ids, so the same pair
            // can't be stored twice.
            CreateTable(
                "dbo.AdministratorSecurityGroups",
                c => new
                    {
                        Administrator_Id = c.Int(nullable: false),
                        SecurityGroup_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Administrator_Id, t.SecurityGroup_Id });
            
            CreateTable(
                "dbo.SecurityGroupSecurityPermissions",
                c => new
                    {
                        SecurityGroup_Id = c.Int(nullable: false),
                        SecurityPermission_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.SecurityGroup_Id, t.SecurityPermission_Id });
            
            // Areas is created before any foreign key is added, because both Doors.AreaId and
            // SecurityPermissions.Area_Id will reference it.
            CreateTable(
                "dbo.Areas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 32),
                        Description = c.String(maxLength: 255),
                        CreatedTimestamp = c.DateTime(),
                        CustomerId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.SecurityGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 60),
                        Description = c.String(maxLength: 255),
                        HasMemberMaintenanceAccess = c.Boolean(nullable: false),
                        LastChangedTimestamp = c.DateTime(),
                        CustomerId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // The six scope ids are nullable, so a permission row may leave any of them unset.
            // CustomerId is the only reference that is required.
            CreateTable(
                "dbo.SecurityPermissions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 255),
                        TaskType = c.String(nullable: false),
                        CustomerId = c.Int(nullable: false),
                        Site_Id = c.Int(),
                        CommunicationServer_Id = c.Int(),
                        Reader_Id = c.Int(),
                        Door_Id = c.Int(),
                        Area_Id = c.Int(),
                        DoorPanel_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            // AreaId comes back as a nullable int. Existing door rows therefore get null, and the
            // foreign key to the empty Areas table can still be added without violations.
            AddColumn("dbo.Doors", "AreaId", c => c.Int());
            AlterColumn("dbo.DefaultNotificationSettings", "NotificationType", c => c.Int(nullable: false));
            // These indexes recreate exactly those dropped in Up, one per foreign-key column.
            CreateIndex("dbo.AdministratorSecurityGroups", "SecurityGroup_Id");
            CreateIndex("dbo.AdministratorSecurityGroups", "Administrator_Id");
            CreateIndex("dbo.SecurityGroupSecurityPermissions", "SecurityPermission_Id");
            CreateIndex("dbo.SecurityGroupSecurityPermissions", "SecurityGroup_Id");
            CreateIndex("dbo.Areas", "CustomerId");
            CreateIndex("dbo.Doors", "AreaId");
            CreateIndex("dbo.SecurityGroups", "CustomerId");
            CreateIndex("dbo.SecurityPermissions", "CustomerId");
            CreateIndex("dbo.SecurityPermissions", "Site_Id");
            CreateIndex("dbo.SecurityPermissions", "CommunicationServer_Id");
            CreateIndex("dbo.SecurityPermissions", "Reader_Id");
            CreateIndex("dbo.SecurityPermissions", "Door_Id");
            CreateIndex("dbo.SecurityPermissions", "Area_Id");
            CreateIndex("dbo.SecurityPermissions", "DoorPanel_Id");
            // Join-table rows are deleted in cascade when either the administrator, group or
            // permission they link is deleted.
            AddForeignKey("dbo.AdministratorSecurityGroups", "SecurityGroup_Id", "dbo.SecurityGroups", "Id", cascadeDelete: true);
            AddForeignKey("dbo.AdministratorSecurityGroups", "Administrator_Id", "dbo.Administrators", "Id", cascadeDelete: true);
            AddForeignKey("dbo.SecurityGroupSecurityPermissions", "SecurityPermission_Id", "dbo.SecurityPermissions", "Id", cascadeDelete: true);
            AddForeignKey("dbo.SecurityGroupSecurityPermissions", "SecurityGroup_Id", "dbo.SecurityGroups", "Id", cascadeDelete: true);
            // Without cascadeDelete, a customer that still owns areas can't be deleted.
            // SecurityGroups differs: its customer key below cascades, so deleting a customer
            // removes its groups.
            AddForeignKey("dbo.Areas", "CustomerId", "dbo.Customers", "Id");
            AddForeignKey("dbo.Doors", "AreaId", "dbo.Areas", "Id");
            AddForeignKey("dbo.SecurityGroups", "CustomerId", "dbo.Customers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.SecurityPermissions", "CustomerId", "dbo.Customers", "Id");
            // None of the optional scope references cascade, so a site, server, reader, door, area
            // or panel still named by a permission blocks its own deletion.
            AddForeignKey("dbo.SecurityPermissions", "Site_Id", "dbo.Sites", "Id");
            AddForeignKey("dbo.SecurityPermissions", "CommunicationServer_Id", "dbo.CommunicationServers", "Id");
            AddForeignKey("dbo.SecurityPermissions", "Reader_Id", "dbo.Readers", "Id");
            AddForeignKey("dbo.SecurityPermissions", "Door_Id", "dbo.Doors", "Id");
            AddForeignKey("dbo.SecurityPermissions", "Area_Id", "dbo.Areas", "Id");
            AddForeignKey("dbo.SecurityPermissions", "DoorPanel_Id", "dbo.HardwarePanels", "Id");
        }
    }
}
