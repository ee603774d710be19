/*
 * Adds nine columns to the Doors table: seven non-nullable settings (one integer, six booleans)
 * and two nullable area ids, each tied to Areas by a foreign key. Down undoes Up in reverse: keys
 * first, then columns in reverse order of creation.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAdditionalAPBDoorFields : DbMigration
    {
        public override void Up()
        {
            // Non-nullable columns need a default so rows already in Doors can take the new
            // column, so existing doors get 0 here and false in the six boolean columns below.
            AddColumn("dbo.Doors", "APBTimeOut", c => c.Int(nullable: false, defaultValue: 0));
            AddColumn("dbo.Doors", "EnableAPB", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Doors", "APBReportUserLocation", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Doors", "APBIgnoreDoorContact", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Doors", "APBSoft", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Doors", "APBExcludeSecurity", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Doors", "APBExcludeSupervisor", c => c.Boolean(nullable: false, defaultValue: false));
            // Nullable, so existing doors start with no area on either side.
            AddColumn("dbo.Doors", "InsideAreaId", c => c.Int());
            AddColumn("dbo.Doors", "OutsideAreaId", c => c.Int());
            AddForeignKey("dbo.Doors", "InsideAreaId", "dbo.Areas", "Id");
            AddForeignKey("dbo.Doors", "OutsideAreaId", "dbo.Areas", "Id");
        }
        
        public override void Down()
        {
            // A column still referenced by a foreign key cannot be dropped, so both keys are
            // removed first.
            DropForeignKey("dbo.Doors", "OutsideAreaId", "dbo.Areas");
            DropForeignKey("dbo.Doors", "InsideAreaId", "dbo.Areas");
            DropColumn("dbo.Doors", "OutsideAreaId");
            DropColumn("dbo.Doors", "InsideAreaId");
            DropColumn("dbo.Doors", "APBExcludeSupervisor");
            DropColumn("dbo.Doors", "APBExcludeSecurity");
            DropColumn("dbo.Doors", "APBSoft");
            DropColumn("dbo.Doors", "APBIgnoreDoorContact");
            DropColumn("dbo.Doors", "APBReportUserLocation");
            DropColumn("dbo.Doors", "EnableAPB");
            DropColumn("dbo.Doors", "APBTimeOut");
        }
    }
}
