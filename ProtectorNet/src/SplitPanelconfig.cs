using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class SplitPanelconfig : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            DropForeignKey("dbo.DoorPanels", "CustomerId", "dbo.Customers");
            RenameTable(name: "dbo.DoorPanels", newName: "HardwarePanels");
            AddColumn("dbo.HardwarePanels", "Discriminator", c => c.String(nullable: false, maxLength: 128));
            AlterColumn("dbo.HardwarePanels", "IntegratedMotionEnabled", c => c.Boolean());
            AlterColumn("dbo.HardwarePanels", "MotionTotalSampling", c => c.Short());
            AlterColumn("dbo.HardwarePanels", "MotionOnDetections", c => c.Short());
            AlterColumn("dbo.HardwarePanels", "MotionOffDetections", c => c.Short());
            AlterColumn("dbo.HardwarePanels", "MotionMinimumHoldTime", c => c.Short());
            AlterColumn("dbo.HardwarePanels", "ForcedOpenBuzzerAdditionalTime", c => c.Short());
            AlterColumn("dbo.HardwarePanels", "ForcedOpenBlockingTimeAfterDoorClosed", c => c.Short());
            AddForeignKey("dbo.HardwarePanels", "CustomerId", "dbo.Customers", "Id");
            DropColumn("dbo.HardwarePanels", "WarrantyStartDate");
            DropColumn("dbo.HardwarePanels", "Priority");
        }
        
        public override void Down()
        {
            AddColumn("dbo.HardwarePanels", "Priority", c => c.Int(nullable: false));
            AddColumn("dbo.HardwarePanels", "WarrantyStartDate", c => c.DateTime());
            DropForeignKey("dbo.HardwarePanels", "CustomerId", "dbo.Customers");
            AlterColumn("dbo.HardwarePanels", "ForcedOpenBlockingTimeAfterDoorClosed", c => c.Short(nullable: false));
            AlterColumn("dbo.HardwarePanels", "ForcedOpenBuzzerAdditionalTime", c => c.Short(nullable: false));
            AlterColumn("dbo.HardwarePanels", "MotionMinimumHoldTime", c => c.Short(nullable: false));
            AlterColumn("dbo.HardwarePanels", "MotionOffDetections", c => c.Short(nullable: false));
            AlterColumn("dbo.HardwarePanels", "MotionOnDetections", c => c.Short(nullable: false));
            AlterColumn("dbo.HardwarePanels", "MotionTotalSampling", c => c.Short(nullable: false));
            AlterColumn("dbo.HardwarePanels", "IntegratedMotionEnabled", c => c.Boolean(nullable: false));
            DropColumn("dbo.HardwarePanels", "Discriminator");
            AddForeignKey("dbo.HardwarePanels", "CustomerId", "dbo.Customers", "Id");
            RenameTable(name: "dbo.HardwarePanels", newName: "DoorPanels");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201406101515120_Split Panel config"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(SplitPanelconfig));
    }
}
