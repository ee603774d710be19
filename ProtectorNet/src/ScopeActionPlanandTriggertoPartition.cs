using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
 
namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ScopeActionPlanandTriggertoPartition : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ScopeActionPlanandTriggertoPartition));

        string IMigrationMetadata.Id
        {
            get { return "201609171813508_Scope Action Plan and Trigger to Partition"; }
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
            DropForeignKey("dbo.ActionPlanTriggers", "PartitionId", "dbo.Partitions");
            AddColumn("dbo.ActionPlans", "PartitionId", c => c.Int(nullable: false));
            AlterColumn("dbo.ActionPlanTriggers", "PartitionId", c => c.Int(nullable: false));
            AddForeignKey("dbo.ActionPlans", "PartitionId", "dbo.Partitions", "Id");
            AddForeignKey("dbo.ActionPlanTriggers", "PartitionId", "dbo.Partitions", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ActionPlanTriggers", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.ActionPlans", "PartitionId", "dbo.Partitions");
            AlterColumn("dbo.ActionPlanTriggers", "PartitionId", c => c.Int());
            DropColumn("dbo.ActionPlans", "PartitionId");
            AddForeignKey("dbo.ActionPlanTriggers", "PartitionId", "dbo.Partitions", "Id");
        }
    }
}
