/*
 * Entity Framework migration that adds an ActionPlans table and an ActionPlanTriggers table tying
 * each plan to a customer and, optionally, a site, partition and user. Up creates both tables and
 * Down removes them in reverse order. The migration's Id and target model come from the designer
 * part of the same partial class.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddLinkingTables : DbMigration
    {
        public override void Up()
        {
            // ActionPlans is created first because the ActionPlanTriggers foreign key points at
            // it.
            CreateTable(
                "dbo.ActionPlans",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Deleted = c.Int(nullable: false),
                        Name = c.String(),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(),
                        Active = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Deleting a plan or customer also deletes its triggers, while SiteId and PartitionId
            // keys have no cascade, so referenced sites and partitions cannot be deleted.
            CreateTable(
                "dbo.ActionPlanTriggers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ActionPlanId = c.Int(nullable: false),
                        CustomerId = c.Int(nullable: false),
                        SiteId = c.Int(),
                        PartitionId = c.Int(),
                        User = c.Int(),
                        Minutes = c.Int(nullable: false),
                        CreateDate = c.DateTime(),
                        LastModifiedDate = c.DateTime(),
                        TriggerType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ActionPlans", t => t.ActionPlanId, cascadeDelete: true)
                .ForeignKey("dbo.Customers", t => t.CustomerId, cascadeDelete: true)
                .ForeignKey("dbo.Partitions", t => t.PartitionId)
                .ForeignKey("dbo.Sites", t => t.SiteId);
            
        }
        
        public override void Down()
        {
            // Keys are dropped before their table, and ActionPlanTriggers before ActionPlans,
            // which it references.
            DropForeignKey("dbo.ActionPlanTriggers", "SiteId", "dbo.Sites");
            DropForeignKey("dbo.ActionPlanTriggers", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.ActionPlanTriggers", "CustomerId", "dbo.Customers");
            DropForeignKey("dbo.ActionPlanTriggers", "ActionPlanId", "dbo.ActionPlans");
            DropTable("dbo.ActionPlanTriggers");
            DropTable("dbo.ActionPlans");
        }
    }
}
