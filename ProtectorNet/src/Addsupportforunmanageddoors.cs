/*
 * Reshapes the dbo.Doors table so that it can hold door rows that carry fewer settings, and links
 * doors to panel inputs and camera associations. Up drops two foreign keys, adds four columns,
 * makes about three dozen door-setting columns nullable, and then adds the new foreign keys and
 * restores the ParentPanelId one. Down undoes these steps in reverse order and brings back the
 * foreign key on CameraIntegratorId. The generated partial class half supplies the migration Id
 * and the stored Target model.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Addsupportforunmanageddoors : DbMigration
    {
        /// <summary>
        /// Foreign keys are dropped first and added last, so the columns they cover are never
        /// changed while a constraint still holds them.
        /// </summary>
        public override void Up()
        {
            DropForeignKey("dbo.Doors", "ParentPanelId", "dbo.HardwarePanels");
            // Up never restores this key on CameraIntegratorId; from here on the reference to
            // CameraIntegrators is enforced on the new CameraIntegrator_Id column at the end of
            // Up.
            DropForeignKey("dbo.Doors", "CameraIntegratorId", "dbo.CameraIntegrators");
            AddColumn("dbo.Doors", "InputId", c => c.Int());
            // This column is non-nullable and limited to 128 characters, and Entity Framework
            // names the column it uses to tell entity types apart in one table this way by
            // convention. Existing door rows must get a value here when the column is added.
            AddColumn("dbo.Doors", "Discriminator", c => c.String(nullable: false, maxLength: 128));
            AddColumn("dbo.Doors", "CameraIntegrator_Id", c => c.Int());
            // Nullable, so camera associations that point at no door of this kind stay valid.
            AddColumn("dbo.CameraAssociations", "UnmanagedDoorId", c => c.Int());
            // Calling c.Int() or c.Boolean() without nullable: false makes the column nullable, so
            // door rows that do not use these settings can leave them null instead of storing a
            // placeholder.
            AlterColumn("dbo.Doors", "UnlockDelay", c => c.Int());
            AlterColumn("dbo.Doors", "UnlockTime", c => c.Int());
            AlterColumn("dbo.Doors", "RexTimeout", c => c.Int());
            AlterColumn("dbo.Doors", "AllowedHeldOpenTime", c => c.Int());
            AlterColumn("dbo.Doors", "HandicapUnlockDelay", c => c.Int());
            AlterColumn("dbo.Doors", "EnableAPBTimeOut", c => c.Boolean());
            AlterColumn("dbo.Doors", "APBTimeOut", c => c.Int());
            AlterColumn("dbo.Doors", "EnableAPB", c => c.Boolean());
            AlterColumn("dbo.Doors", "APBReportUserLocation", c => c.Boolean());
            AlterColumn("dbo.Doors", "OverrideSiteAPBSettings", c => c.Boolean());
            AlterColumn("dbo.Doors", "APBIgnoreDoorContact", c => c.Boolean());
            AlterColumn("dbo.Doors", "APBSoft", c => c.Boolean());
            AlterColumn("dbo.Doors", "APBExcludeSecurity", c => c.Boolean());
            AlterColumn("dbo.Doors", "APBExcludeSupervisor", c => c.Boolean());
            AlterColumn("dbo.Doors", "HandicapUnlockTime", c => c.Int());
            AlterColumn("dbo.Doors", "DualCredentialFirstCardMustBeSupervisor", c => c.Boolean());
            AlterColumn("dbo.Doors", "PlaySoundOnDoorOpen", c => c.Boolean());
            AlterColumn("dbo.Doors", "DisableForcedOpen", c => c.Boolean());
            AlterColumn("dbo.Doors", "DisableHeldOpen", c => c.Boolean());
            AlterColumn("dbo.Doors", "DisableForcedOpenBuzzer", c => c.Boolean());
            AlterColumn("dbo.Doors", "DisableHeldOpenBuzzer", c => c.Boolean());
            AlterColumn("dbo.Doors", "DisableUnlockByMotion", c => c.Boolean());
            AlterColumn("dbo.Doors", "DisableHeldOpenBuzzerStoppedByDoorClose", c => c.Boolean());
            AlterColumn("dbo.Doors", "DisableForcedOpenBuzzerStoppedByDoorClose", c => c.Boolean());
            AlterColumn("dbo.Doors", "DisableLockAfterDoorOpen", c => c.Boolean());
            AlterColumn("dbo.Doors", "HandicapOpenerExists", c => c.Boolean());
            AlterColumn("dbo.Doors", "AutoOpenerNotOpenedWithCard", c => c.Boolean());
            AlterColumn("dbo.Doors", "DoNotUnlockIfPairedDoorOpen", c => c.Boolean());
            AlterColumn("dbo.Doors", "AutoOpenerOpenWithRex", c => c.Boolean());
            AlterColumn("dbo.Doors", "AutoOpenerOpenWithMotion", c => c.Boolean());
            AlterColumn("dbo.Doors", "DoNotUnlockOnEmergencyAlarm", c => c.Boolean());
            AlterColumn("dbo.Doors", "IndexOnPanel", c => c.Int());
            AlterColumn("dbo.Doors", "InsideAreaId", c => c.Int());
            AlterColumn("dbo.Doors", "OutsideAreaId", c => c.Int());
            AlterColumn("dbo.Doors", "HolidayTimeZoneGroupId", c => c.Int());
            AlterColumn("dbo.Doors", "DoorTimeZoneId", c => c.Int());
            // Each new key is added only after its column exists, because a constraint cannot name
            // a column that is missing.
            AddForeignKey("dbo.Doors", "InputId", "dbo.PanelInputConfigurations", "Id");
            // Points from CameraAssociations back into Doors, so a door row must exist before a
            // camera association can reference it by UnmanagedDoorId.
            AddForeignKey("dbo.CameraAssociations", "UnmanagedDoorId", "dbo.Doors", "Id");
            // Restores the ParentPanelId link to HardwarePanels that was dropped at the start of
            // Up.
            AddForeignKey("dbo.Doors", "ParentPanelId", "dbo.HardwarePanels", "Id");
            AddForeignKey("dbo.Doors", "CameraIntegrator_Id", "dbo.CameraIntegrators", "Id");
        }
        
        /// <summary>
        /// Down runs the steps of Up in reverse order. It drops every key that Up added, makes the
        /// columns NOT NULL again, drops the added columns, and then re-adds the original two keys.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.Doors", "CameraIntegrator_Id", "dbo.CameraIntegrators");
            DropForeignKey("dbo.Doors", "ParentPanelId", "dbo.HardwarePanels");
            DropForeignKey("dbo.CameraAssociations", "UnmanagedDoorId", "dbo.Doors");
            DropForeignKey("dbo.Doors", "InputId", "dbo.PanelInputConfigurations");
            // Turning a column back to NOT NULL fails if any row still holds null in it. Those
            // rows must be filled or removed before Down runs.
            AlterColumn("dbo.Doors", "DoorTimeZoneId", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "HolidayTimeZoneGroupId", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "OutsideAreaId", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "InsideAreaId", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "IndexOnPanel", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "DoNotUnlockOnEmergencyAlarm", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "AutoOpenerOpenWithMotion", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "AutoOpenerOpenWithRex", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DoNotUnlockIfPairedDoorOpen", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "AutoOpenerNotOpenedWithCard", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "HandicapOpenerExists", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DisableLockAfterDoorOpen", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DisableForcedOpenBuzzerStoppedByDoorClose", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DisableHeldOpenBuzzerStoppedByDoorClose", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DisableUnlockByMotion", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DisableHeldOpenBuzzer", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DisableForcedOpenBuzzer", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DisableHeldOpen", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DisableForcedOpen", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "PlaySoundOnDoorOpen", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "DualCredentialFirstCardMustBeSupervisor", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "HandicapUnlockTime", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "APBExcludeSupervisor", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "APBExcludeSecurity", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "APBSoft", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "APBIgnoreDoorContact", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "OverrideSiteAPBSettings", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "APBReportUserLocation", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "EnableAPB", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "APBTimeOut", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "EnableAPBTimeOut", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Doors", "HandicapUnlockDelay", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "AllowedHeldOpenTime", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "RexTimeout", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "UnlockTime", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "UnlockDelay", c => c.Int(nullable: false));
            // These columns can be dropped only because their foreign keys were removed at the top
            // of Down. Dropping them throws away the type marker, the input links, the camera
            // links and the camera integrator links stored in them.
            DropColumn("dbo.CameraAssociations", "UnmanagedDoorId");
            DropColumn("dbo.Doors", "CameraIntegrator_Id");
            DropColumn("dbo.Doors", "Discriminator");
            DropColumn("dbo.Doors", "InputId");
            // Values in CameraIntegrator_Id are not copied back, so this restored key only checks
            // data that is already in CameraIntegratorId.
            AddForeignKey("dbo.Doors", "CameraIntegratorId", "dbo.CameraIntegrators", "Id");
            AddForeignKey("dbo.Doors", "ParentPanelId", "dbo.HardwarePanels", "Id");
        }
    }
}
