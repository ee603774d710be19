/*
 * An Entity Framework migration that removes the Commands table. Up drops the table's two foreign
 * keys and their indexes, then the table itself. Down rebuilds the table, then recreates its
 * indexes and its foreign keys to Customers and HardwarePanels. Its metadata stores no source
 * model snapshot and reads the target snapshot from its resources.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    public sealed class StartOfV2Migrations : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(StartOfV2Migrations));

        string IMigrationMetadata.Id
        {
            get { return "201309191953133_StartOfV2Migrations"; }
        }

        string IMigrationMetadata.Source
        {
            // Returning null gives this migration no stored source model snapshot.
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

		public override void Up()
        {
            // Constraints and indexes are removed before DropTable, the reverse of the order in
            // which Down builds them.
            DropForeignKey("dbo.Commands", "CustomerId", "dbo.Customers");
            DropForeignKey("dbo.Commands", "PanelId", "dbo.HardwarePanels");
            DropIndex("dbo.Commands", new[] { "CustomerId" });
            DropIndex("dbo.Commands", new[] { "PanelId" });
            DropTable("dbo.Commands");
        }
        
        public override void Down()
        {
            // Id is an identity primary key. PanelId and CustomerId are required, so every row
            // must name a panel and a customer.
            CreateTable(
                "dbo.Commands",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CommandKey = c.Byte(nullable: false),
                        Content = c.Binary(),
                        Time = c.DateTime(nullable: false),
                        DateExecuted = c.DateTime(),
                        PanelId = c.Int(nullable: false),
                        CustomerId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Both foreign key columns are indexed first, then the constraints are added,
            // mirroring what Up removes.
            CreateIndex("dbo.Commands", "PanelId");
            CreateIndex("dbo.Commands", "CustomerId");
            AddForeignKey("dbo.Commands", "PanelId", "dbo.HardwarePanels", "Id");
            AddForeignKey("dbo.Commands", "CustomerId", "dbo.Customers", "Id");
        }
	}
}
