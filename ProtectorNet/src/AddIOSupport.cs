namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddIOSupport : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddIOSupport));
        
        string IMigrationMetadata.Id
        {
            get { return "201505221813182_Add IO Support"; }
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
            CreateTable(
                "dbo.HolidayInputGroupAssignments",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        HolidayId = c.Int(nullable: false),
                        InputGroupId = c.Int(nullable: false),
                        TimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Holidays", t => t.HolidayId, cascadeDelete: true)
                .ForeignKey("dbo.HolidayDeviceGroups", t => t.InputGroupId)
                .ForeignKey("dbo.HolidayInputGroupTimeZones", t => t.TimeZoneId, cascadeDelete: true);
            
            CreateTable(
                "dbo.HolidayDeviceGroups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 60),
                        Description = c.String(maxLength: 255),
                        ConcurrencyStamp = c.DateTime(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        PartitionId = c.Int(nullable: false),
                        HolidayOutputGroupTimeZone_Id = c.Int(),
                        HolidayInputGroupTimeZone_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.HolidayOutputGroupTimeZones", t => t.HolidayOutputGroupTimeZone_Id)
                .ForeignKey("dbo.Partitions", t => t.PartitionId)
                .ForeignKey("dbo.HolidayInputGroupTimeZones", t => t.HolidayInputGroupTimeZone_Id);
            
            CreateTable(
                "dbo.HolidayOutputGroupAssignments",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        HolidayId = c.Int(nullable: false),
                        OutputGroupId = c.Int(nullable: false),
                        TimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Holidays", t => t.HolidayId, cascadeDelete: true)
                .ForeignKey("dbo.HolidayDeviceGroups", t => t.OutputGroupId)
                .ForeignKey("dbo.HolidayOutputGroupTimeZones", t => t.TimeZoneId, cascadeDelete: true);
            
            CreateTable(
                "dbo.HolidayOutputGroupTimeZones",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 60),
                        Description = c.String(maxLength: 255),
                        State = c.Int(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ConcurrencyStamp = c.DateTime(),
                        PartitionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Partitions", t => t.PartitionId);
            
            CreateTable(
                "dbo.HolidayOutputGroupTimeSpans",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StartDateTime = c.DateTime(nullable: false),
                        EndDateTime = c.DateTime(nullable: false),
                        Days = c.Int(nullable: false),
                        ProfileId = c.Int(nullable: false),
                        RowVersion = c.DateTime(),
                        TimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.HolidayOutputGroupTimeZones", t => t.TimeZoneId);
            
            CreateTable(
                "dbo.HolidayInputGroupTimeZones",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 60),
                        Description = c.String(maxLength: 255),
                        State = c.Int(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ConcurrencyStamp = c.DateTime(),
                        PartitionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Partitions", t => t.PartitionId);
            
            CreateTable(
                "dbo.HolidayInputGroupTimeSpans",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StartDateTime = c.DateTime(nullable: false),
                        EndDateTime = c.DateTime(nullable: false),
                        Days = c.Int(nullable: false),
                        ProfileId = c.Int(nullable: false),
                        RowVersion = c.DateTime(),
                        TimeZoneId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.HolidayInputGroupTimeZones", t => t.TimeZoneId);
            
            CreateTable(
                "dbo.InputTimeZones",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 60),
                        Description = c.String(maxLength: 255),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ConcurrencyStamp = c.DateTime(),
                        PartitionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Partitions", t => t.PartitionId);
            
            CreateTable(
                "dbo.InputTimeSpans",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StartDateTime = c.DateTime(nullable: false),
                        EndDateTime = c.DateTime(nullable: false),
                        Days = c.Int(nullable: false),
                        ProfileId = c.Int(nullable: false),
                        RowVersion = c.DateTime(),
                        TimeZoneId = c.Int(nullable: false),
                        Mode = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.InputTimeZones", t => t.TimeZoneId);
            
            CreateTable(
                "dbo.OutputTimeZones",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 60),
                        Description = c.String(maxLength: 255),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ConcurrencyStamp = c.DateTime(),
                        PartitionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Partitions", t => t.PartitionId, cascadeDelete: true);
            
            CreateTable(
                "dbo.OutputTimeSpans",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StartDateTime = c.DateTime(nullable: false),
                        EndDateTime = c.DateTime(nullable: false),
                        Days = c.Int(nullable: false),
                        ProfileId = c.Int(nullable: false),
                        RowVersion = c.DateTime(),
                        TimeZoneId = c.Int(nullable: false),
                        Mode = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OutputTimeZones", t => t.TimeZoneId);
            
            AddColumn("dbo.PanelInputConfigurations", "DetectionTime", c => c.Int());
            AddColumn("dbo.PanelInputConfigurations", "Delay", c => c.Int());
            AddColumn("dbo.PanelInputConfigurations", "Duration", c => c.Int());
            AddColumn("dbo.PanelInputConfigurations", "ReportStart", c => c.Boolean());
            AddColumn("dbo.PanelInputConfigurations", "ReportEnd", c => c.Boolean());
            AddColumn("dbo.PanelInputConfigurations", "TargetedOutputs", c => c.String());
            AddColumn("dbo.PanelInputConfigurations", "TimeZoneId", c => c.Int());
            AddColumn("dbo.PanelInputConfigurations", "HolidayGroupId", c => c.Int());
            AddColumn("dbo.PanelInputConfigurations", "Discriminator", c => c.String(nullable: false, maxLength: 128));
            AddColumn("dbo.PanelRelayConfigurations", "Target", c => c.Int());
            AddColumn("dbo.PanelRelayConfigurations", "ResetValue", c => c.Boolean());
            AddColumn("dbo.PanelRelayConfigurations", "Protected", c => c.Boolean());
            AddColumn("dbo.PanelRelayConfigurations", "TimeZoneId", c => c.Int());
            AddColumn("dbo.PanelRelayConfigurations", "HolidayGroupId", c => c.Int());
            AddColumn("dbo.PanelRelayConfigurations", "Discriminator", c => c.String(nullable: false, maxLength: 128));
            AlterColumn("dbo.PanelInputConfigurations", "DefaultInputUsage", c => c.Int());
            AlterColumn("dbo.PanelInputConfigurations", "InputUsage", c => c.Int(nullable: false));
            this.DeleteDefaultContraint("dbo.PanelInputConfigurations", "InputActionCode", false);
            AlterColumn("dbo.PanelInputConfigurations", "InputActionCode", c => c.Int());
            this.DeleteDefaultContraint("dbo.PanelInputConfigurations", "InputTarget", false);
            AlterColumn("dbo.PanelInputConfigurations", "InputTarget", c => c.Int());
            AlterColumn("dbo.PanelInputConfigurations", "DoorIndex", c => c.Int());
            AddForeignKey("dbo.PanelInputConfigurations", "HolidayGroupId", "dbo.HolidayDeviceGroups", "Id");
            AddForeignKey("dbo.PanelInputConfigurations", "TimeZoneId", "dbo.InputTimeZones", "Id");
            AddForeignKey("dbo.PanelRelayConfigurations", "HolidayGroupId", "dbo.HolidayDeviceGroups", "Id");
            AddForeignKey("dbo.PanelRelayConfigurations", "TimeZoneId", "dbo.OutputTimeZones", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.PanelRelayConfigurations", "TimeZoneId", "dbo.OutputTimeZones");
            DropForeignKey("dbo.OutputTimeSpans", "TimeZoneId", "dbo.OutputTimeZones");
            DropForeignKey("dbo.OutputTimeZones", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.PanelRelayConfigurations", "HolidayGroupId", "dbo.HolidayDeviceGroups");
            DropForeignKey("dbo.PanelInputConfigurations", "TimeZoneId", "dbo.InputTimeZones");
            DropForeignKey("dbo.InputTimeSpans", "TimeZoneId", "dbo.InputTimeZones");
            DropForeignKey("dbo.InputTimeZones", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.PanelInputConfigurations", "HolidayGroupId", "dbo.HolidayDeviceGroups");
            DropForeignKey("dbo.HolidayInputGroupAssignments", "TimeZoneId", "dbo.HolidayInputGroupTimeZones");
            DropForeignKey("dbo.HolidayInputGroupTimeSpans", "TimeZoneId", "dbo.HolidayInputGroupTimeZones");
            DropForeignKey("dbo.HolidayInputGroupTimeZones", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.HolidayDeviceGroups", "HolidayInputGroupTimeZone_Id", "dbo.HolidayInputGroupTimeZones");
            DropForeignKey("dbo.HolidayInputGroupAssignments", "InputGroupId", "dbo.HolidayDeviceGroups");
            DropForeignKey("dbo.HolidayDeviceGroups", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.HolidayOutputGroupAssignments", "TimeZoneId", "dbo.HolidayOutputGroupTimeZones");
            DropForeignKey("dbo.HolidayOutputGroupTimeSpans", "TimeZoneId", "dbo.HolidayOutputGroupTimeZones");
            DropForeignKey("dbo.HolidayOutputGroupTimeZones", "PartitionId", "dbo.Partitions");
            DropForeignKey("dbo.HolidayDeviceGroups", "HolidayOutputGroupTimeZone_Id", "dbo.HolidayOutputGroupTimeZones");
            DropForeignKey("dbo.HolidayOutputGroupAssignments", "OutputGroupId", "dbo.HolidayDeviceGroups");
            DropForeignKey("dbo.HolidayOutputGroupAssignments", "HolidayId", "dbo.Holidays");
            DropForeignKey("dbo.HolidayInputGroupAssignments", "HolidayId", "dbo.Holidays");
            AlterColumn("dbo.PanelInputConfigurations", "DoorIndex", c => c.Int(nullable: false));
            AlterColumn("dbo.PanelInputConfigurations", "InputTarget", c => c.Byte(nullable: false));
            AlterColumn("dbo.PanelInputConfigurations", "InputActionCode", c => c.Byte(nullable: false));
            AlterColumn("dbo.PanelInputConfigurations", "InputUsage", c => c.Byte(nullable: false));
            AlterColumn("dbo.PanelInputConfigurations", "DefaultInputUsage", c => c.Byte(nullable: false));
            DropColumn("dbo.PanelRelayConfigurations", "Discriminator");
            DropColumn("dbo.PanelRelayConfigurations", "HolidayGroupId");
            DropColumn("dbo.PanelRelayConfigurations", "TimeZoneId");
            DropColumn("dbo.PanelRelayConfigurations", "Protected");
            DropColumn("dbo.PanelRelayConfigurations", "ResetValue");
            DropColumn("dbo.PanelRelayConfigurations", "Target");
            DropColumn("dbo.PanelInputConfigurations", "Discriminator");
            DropColumn("dbo.PanelInputConfigurations", "HolidayGroupId");
            DropColumn("dbo.PanelInputConfigurations", "TimeZoneId");
            DropColumn("dbo.PanelInputConfigurations", "TargetedOutputs");
            DropColumn("dbo.PanelInputConfigurations", "ReportEnd");
            DropColumn("dbo.PanelInputConfigurations", "ReportStart");
            DropColumn("dbo.PanelInputConfigurations", "Duration");
            DropColumn("dbo.PanelInputConfigurations", "Delay");
            DropColumn("dbo.PanelInputConfigurations", "DetectionTime");
            DropTable("dbo.OutputTimeSpans");
            DropTable("dbo.OutputTimeZones");
            DropTable("dbo.InputTimeSpans");
            DropTable("dbo.InputTimeZones");
            DropTable("dbo.HolidayInputGroupTimeSpans");
            DropTable("dbo.HolidayInputGroupTimeZones");
            DropTable("dbo.HolidayOutputGroupTimeSpans");
            DropTable("dbo.HolidayOutputGroupTimeZones");
            DropTable("dbo.HolidayOutputGroupAssignments");
            DropTable("dbo.HolidayDeviceGroups");
            DropTable("dbo.HolidayInputGroupAssignments");
        }
    }
}
