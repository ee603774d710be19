/*
 * Configures Entity Framework migrations for MainDatabaseContext, with automatic migrations
 * switched off and migration classes kept under DB\Migrations, and fills in reference data in
 * Seed. Seed upserts the panel model catalog, brings the permission table in line with the
 * Permissions enum, and writes one default notification setting for each NotificationType value.
 * Permission and notification categories come from attributes on the enum fields. The notification
 * lookup uses GetCategoryForNotification. Most work is committed by the final SaveChanges, but one
 * permission deletion is saved earlier on its own.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.Data.Helpers;
using log4net;

namespace ProtectorNet
{
    public sealed class DBConfiguration : System.Data.Entity.Migrations.DbMigrationsConfiguration<MainDatabaseContext>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DBConfiguration));

        public DBConfiguration()
        {
            // THIS MUST BE FALSE BECAUSE AUTOMIGRATIONS HAVE DATA LOSS! (even for adding non-nullable 
            // fields to existing tables)
            // See System.Data.Entity.Migrations.Infrastructure.MigratorScriptingDecorator.Generate()
            // for more information on this.
            AutomaticMigrationsEnabled = false;

            // Relative folder where scaffolded migration classes are generated; moving existing
            // migrations means changing this path too.
            MigrationsDirectory = @"DB\Migrations";
        }

        /// <summary>
        /// Seed can run again on every migration pass, so each step here must be safe to repeat;
        /// keyed AddOrUpdate calls make a rerun update rows instead of duplicating them.
        /// </summary>
        protected override void Seed(MainDatabaseContext context)
        {
			// Matches on Name: an existing model with the same name has its values overwritten, a
			// new name is inserted, and a model dropped from this list is never deleted; renaming
			// an entry leaves the old row in place and adds a new one.
			context.PanelModels.AddOrUpdate(
				a => a.Name,
				new[] {
							// IP Doors
							new PanelModel("VAX-1D", "Over The Door Module with POE Power", PanelClassification.Door, FirmwareVersion.FirmwareDeviceType.ODM, false, false, 1, 2, 4, 3, 0, 0),							
                            new PanelModel("VAX-1D-REX", "Over The Door Module with POE Power and Integrated Motion", PanelClassification.Door, FirmwareVersion.FirmwareDeviceType.ODM, true, false, 1, 2, 4, 3, 0, 0),
							new PanelModel("VAX-2D", "Two Door Module with POE Power", PanelClassification.Door, FirmwareVersion.FirmwareDeviceType.TDM, false, false, 2, 2, 4, 3, 0, 0),
							new PanelModel("VAX-APERIO-2", "Aperio 2 Door Module", PanelClassification.Door, FirmwareVersion.FirmwareDeviceType.APERIO2, false, false, 2, 2, 4, 3, 0, 0),
							new PanelModel("VAX-APERIO-4", "Aperio 4 Door Module", PanelClassification.Door, FirmwareVersion.FirmwareDeviceType.APERIO4, false, false, 4, 4, 4, 3, 0, 0),
							new PanelModel("VAX-APERIO-8", "Aperio 8 Door Module", PanelClassification.Door, FirmwareVersion.FirmwareDeviceType.APERIO8, false, false, 8, 8, 4, 3, 0, 0),

                            // IP Elevators
							new PanelModel("VAX-ELV-STR", "Elevator", PanelClassification.Elevator, FirmwareVersion.FirmwareDeviceType.ELEVATOR64, false, false, 0, 2, 8, 8, 8, 4),

                            // IP I/O
                            new PanelModel("VAX-IO-STR", "I/O Panel", PanelClassification.IO, FirmwareVersion.FirmwareDeviceType.IO64, false, false, 0, 2, 8, 8, 8, 0)
						}
				);

            // add new permissions, if any
            AvailablePermission[] newPermissions = Enum.GetValues(typeof(Permissions)).Cast<Permissions>().Select(
                val => new AvailablePermission { Category = DescriptiveEnumHelper.GetCategoryForEnum<Permissions>(val), Name = val.ToString() }
                ).ToArray();

            // remove the removed permissions, if any
            AvailablePermission permRemoved = context.AvailablePermissions.Where(a => a.Name == "Override_Relay").FirstOrDefault();
            // Upserts never delete rows, so a permission retired from the enum has to be removed
            // explicitly; once it is gone, FirstOrDefault returns null and later runs skip this
            // step.
            if (permRemoved != null)
            {
                context.AvailablePermissions.Remove(permRemoved);
                // The deletion is committed here, before the upsert below reads existing rows by
                // Name.
                context.SaveChanges();
            }


            // Each Permissions member gives one row whose Name is the member's identifier, so
            // renaming a member adds a new row and keeps the old one.
            context.AvailablePermissions.AddOrUpdate(a => a.Name, newPermissions);


            // Only the notification types listed here get IsAlert set; any other type becomes a
            // non-alert, and a type listed twice has no extra effect because the list is only used
            // through Contains.
            List<NotificationType> alerts = new List<NotificationType>() { 
                NotificationType.EventPanelFirmwareUpdateMode, 
                NotificationType.PanelFailedToUpdateTime,
                NotificationType.PanelInvalidConnectionAttempt,
                NotificationType.PanelRefusedLogin,
                NotificationType.PanelRefusedCommand,
                NotificationType.PanelCommandFailed,
                NotificationType.PanelInvalidConnectionAttemptFirmwareTooNew,
                NotificationType.PanelInvalidConnectionAttemptFirmwareTooOld,
                NotificationType.EventDoorForcedOpen,
                NotificationType.EventDoorHeldOpen,
                NotificationType.EventDoorTzModeOverrideDisabled,
                NotificationType.EventDoorTzModeOverrideEnabled,
                NotificationType.EventFloorTzModeOverrideEnabledWithAutoResume,
                NotificationType.EventFloorTzModeOverrideEnabled,
                NotificationType.EventFloorTzModeOverrideDisabled,
                NotificationType.EventDoorTzModeOverrideEnabledWithAutoResume,
                NotificationType.EventDoorSecurityLevelChanged,
                NotificationType.EventReaderWrongTimeZone,
                NotificationType.EventReaderNoPrivilege,
                NotificationType.EventReaderCardInvalid,
                NotificationType.EventReaderCardStartWorkingDateInvalid,
                NotificationType.EventReaderCardLastWorkingDateInvalid,
                NotificationType.EventReaderPinIncorrect,
                NotificationType.EventReaderSecurityLevelInvalid,
                NotificationType.EventReaderApbViolatedNotAllowed, 
                NotificationType.EventReaderApbViolatedButAllowed,
                NotificationType.EventReaderUnknownCardFormat,
                NotificationType.EventReaderCardExpectPin,
                NotificationType.PanelDisconnected,
                NotificationType.EventReaderDoorBannedFromUnlocking,
                NotificationType.EventFloorFloorNotAllowedWithCard,
                NotificationType.EventFloorFloorNotAllowedWithoutCard,
                NotificationType.PanelInvalidPanelType,
                NotificationType.ActionPlanError
            };            

            // AddOrUpdate overwrites every property of a matched row, so each seed run resets
            // ShouldEmail to false and restores IsAlert, Name and Category on existing settings,
            // replacing any values stored since.
            List<DefaultNotificationSetting> baseList = Enum.GetValues(typeof(NotificationType)).Cast<NotificationType>().Select(
                s => new DefaultNotificationSetting { NotificationTypeVal = (int)s, ShouldEmail = false,
                    IsAlert = alerts.Contains(s),
                    Name = DescriptiveEnumHelper.GetDescriptionForEnum<NotificationType>(s),
                    Category = GetCategoryForNotification(s) }
                ).ToList();

            // Rows are matched on the integer value, so renumbering an enum member points it at a
            // different row, while renaming it only updates Name.
            context.DefaultNotificationSettings.AddOrUpdate(p => p.NotificationTypeVal, baseList.ToArray());

            // This single save commits the panel models, the permission upsert and the
            // notification settings together.
            context.SaveChanges();
        }

        /// <summary>
        /// Reads the category attribute from the enum field by name through reflection, without
        /// inheritance, which works for values that match a declared member, as the ones from
        /// Enum.GetValues in Seed do.
        /// </summary>
        private string GetCategoryForNotification(NotificationType notType)
        {
            NotificationCategoryAttribute[] attr = (NotificationCategoryAttribute[])typeof(ProtectorNet.Notifications.NotificationType)
                                                                                    .GetField(notType.ToString())
                                                                                    .GetCustomAttributes(typeof(NotificationCategoryAttribute), false);
            // For example, a member without NotificationCategoryAttribute is filed under
            // "General".
            if (attr.Length == 0) return "General";
            // Only the first attribute found is used.
            return attr[0].CategoryName;
        }

    }
}
