/*
 * Entity Framework 6 schema migration that makes a set of columns on the dbo.Doors table
 * non-nullable and gives each one a database default. The other partial declaration of this class
 * supplies the migration's identity through IMigrationMetadata, and Entity Framework calls Up when
 * this migration is applied. Each AlterColumn call only queues a schema operation; the framework
 * turns the queued operations into SQL after Up returns.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SetDoorDefaultValues : DbMigration
    {
        /// <summary>
        /// Every column is redefined with nullable: false, so the default is the value the database
        /// fills in when an insert leaves the column out. All boolean flags default to false, and
        /// only the integer columns carry differing defaults.
        /// </summary>
        public override void Up()
        {
            // Column names must match existing dbo.Doors columns exactly, because AlterColumn
            // changes a column in place rather than adding one.
            AlterColumn("dbo.Doors", "EnableAPB", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "EnableAPBTimeOut", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "APBReportUserLocation", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "OverrideSiteAPBSettings", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "APBIgnoreDoorContact", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "APBSoft", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "APBExcludeSecurity", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "APBExcludeSupervisor", c => c.Boolean(nullable: false, defaultValue: false));
            // HandicapUnlockTime sits among the boolean flags but is an Int column that defaults
            // to 500.
            AlterColumn("dbo.Doors", "HandicapUnlockTime", c => c.Int(nullable: false, defaultValue:500));
            AlterColumn("dbo.Doors", "DualCredentialFirstCardMustBeSupervisor", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "PlaySoundOnDoorOpen", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DisableForcedOpen", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DisableHeldOpen", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DisableForcedOpenBuzzer", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DisableHeldOpenBuzzer", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DisableUnlockByMotion", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DisableHeldOpenBuzzerStoppedByDoorClose", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DisableForcedOpenBuzzerStoppedByDoorClose", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DisableLockAfterDoorOpen", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "HandicapOpenerExists", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "AutoOpenerNotOpenedWithCard", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DoNotUnlockIfPairedDoorOpen", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "AutoOpenerOpenWithRex", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "AutoOpenerOpenWithMotion", c => c.Boolean(nullable: false, defaultValue: false));
            AlterColumn("dbo.Doors", "DoNotUnlockOnEmergencyAlarm", c => c.Boolean(nullable: false, defaultValue: false));
            // IndexOnPanel and UnlockDelay default to 0, unlike the other integer columns.
            AlterColumn("dbo.Doors", "IndexOnPanel", c => c.Int(nullable: false, defaultValue:0));
            AlterColumn("dbo.Doors", "UnlockDelay", c => c.Int(nullable: false, defaultValue:0));
            // UnlockTime and RexTimeout share the default 5000, ten times the 500 given to
            // HandicapUnlockTime.
            AlterColumn("dbo.Doors", "UnlockTime", c => c.Int(nullable: false, defaultValue:5000));
            AlterColumn("dbo.Doors", "RexTimeout", c => c.Int(nullable: false, defaultValue:5000));
            // AllowedHeldOpenTime defaults to 20000, four times the 5000 given to UnlockTime.
            AlterColumn("dbo.Doors", "AllowedHeldOpenTime", c => c.Int(nullable: false, defaultValue:20000));
            // HandicapUnlockDelay defaults to 100, whereas UnlockDelay above defaults to 0.
            AlterColumn("dbo.Doors", "HandicapUnlockDelay", c => c.Int(nullable: false, defaultValue:100));
        }
        
        public override void Down()
        {
        }
    }
}
