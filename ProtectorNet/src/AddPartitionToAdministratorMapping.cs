/*
 * Adds a join table that grants an administrator a permission within one partition. Up builds the
 * table, its keys and indexes in one chained call; Down undoes this in reverse, dropping
 * constraints and indexes before the table.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionToAdministratorMapping : DbMigration
    {
        public override void Up()
        {
            // The three-column primary key lets an administrator hold the same permission in
            // several partitions, but only once per partition. Each foreign key cascades, so
            // deleting an administrator, permission or partition also deletes its privilege rows.
            CreateTable(
                "dbo.AdministratorPartitionPrivileges",
                c => new
                    {
                        PartitionId = c.Int(nullable: false),
                        AdministratorId = c.Int(nullable: false),
                        AvailablePermissionId = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => new { t.PartitionId, t.AdministratorId, t.AvailablePermissionId })
                .ForeignKey("dbo.Administrators", t => t.AdministratorId, cascadeDelete: true)
                .ForeignKey("dbo.AvailablePermissions", t => t.AvailablePermissionId, cascadeDelete: true)
                .ForeignKey("dbo.Partitions", t => t.PartitionId, cascadeDelete: true)
                .Index(t => t.AdministratorId)
                .Index(t => t.AvailablePermissionId)
                .Index(t => t.PartitionId);
            
        }
        
        public override void Down()
        {
            // The foreign keys go first so that nothing constrains the table when it is dropped.
            DropForeignKey("dbo.AdministratorPartitionPrivileges", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.AdministratorPartitionPrivileges", "AvailablePermissionId", "dbo.AvailablePermissions");
            DropForeignKey("dbo.AdministratorPartitionPrivileges", "AdministratorId", "dbo.Administrators");
            DropIndex("dbo.AdministratorPartitionPrivileges", new[] { "PartitionId" });
            DropIndex("dbo.AdministratorPartitionPrivileges", new[] { "AvailablePermissionId" });
            DropIndex("dbo.AdministratorPartitionPrivileges", new[] { "AdministratorId" });
            DropTable("dbo.AdministratorPartitionPrivileges");
        }
    }
}
