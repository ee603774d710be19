/*
 * Builds audit records of what an administrator did, as extension methods on MainDatabaseContext.
 * Almost every public method calls CreateNewLogItem, which stamps the session's customer and
 * administrator ids and the UTC time, stores the affected entity as Source and adds the record to
 * the context's AdministrativeLog set; the method then picks a template from
 * AdministrativeLogMessages by ActivityType and fills LogEntry. When a DbEntityEntry is supplied,
 * ParseChanges compares its original and current values and keeps only the properties that differ,
 * and LogChangesToString turns each side into bracketed text that the Modify templates embed.
 * Nothing here saves the context, so a record is written only when the caller saves the same
 * context. AdministratorLoginActivity is the one method that builds its record without
 * CreateNewLogItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.Entity.Core;

using ProtectorNet.Db;
using ProtectorNet.Data;
using ProtectorNet.Resources;

namespace ProtectorNet.Data
{
    /// <summary>
    /// Holds no state of its own, so each call depends only on its arguments, the context passed in
    /// and the clock. In most methods an ActivityType the method does not handle falls to the
    /// UnknownOperationType template, so an entry is still queued and shows only the
    /// administrator's name.
    /// </summary>
    public static class AdminLogFactory
    {
        /// <summary>
        /// Logs a purge of notification records, with the customer as Source and ageInDays as the
        /// second format argument. No change entry is passed, so OriginalValues and NewValues are
        /// empty strings. The customer id stored on the entry comes from the admin session, not
        /// from the customer argument, which only becomes the Source.
        /// </summary>
        public static AdministrativeLogEntry DatabasePurgeNotifications(this MainDatabaseContext dbContext, Customer customer, IAdminSession admin, int ageInDays)
        {
            // The entry is added to the context inside CreateNewLogItem before the message exists;
            // the text assigned on the next line lands on that same tracked object, so it is still
            // saved with the entry.
            var logEntry = CreateNewLogItem(dbContext, admin, customer);
            logEntry.LogEntry = string.Format(AdministrativeLogMessages.DatabasePurgeNotifications, admin.FullName, ageInDays);

            return logEntry;
        }

        /// <summary>
        /// Same shape as the notification purge, for the administrative log itself; ageInDays is
        /// again the second argument, so a threshold of 90 gives the template 90 at placeholder
        /// {1}.
        /// </summary>
        public static AdministrativeLogEntry DatabasePurgeAdminLog(this MainDatabaseContext dbContext, Customer customer, IAdminSession admin, int ageInDays)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, customer);
            logEntry.LogEntry = string.Format(AdministrativeLogMessages.DatabasePurgeAdminLog, admin.FullName, ageInDays);

            return logEntry;
        }

        /// <summary>
        /// Logs a change to a user record, with the user as Source. changes is read only by
        /// CreateNewLogItem and matters for Modify, whose template embeds the before and after
        /// strings. card is read only by the four credential cases, which show its FullDisplay, so
        /// it must be supplied for those types and may be left out for the others.
        /// </summary>
        public static AdministrativeLogEntry UserActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, User user, DbEntityEntry<User> changes = null, Card card = null)
        {
            // Passing the change entry here is what fills logEntry.OriginalValues and NewValues;
            // without it both are empty strings, and a Modify message shows nothing in those two
            // slots.
            var logEntry = CreateNewLogItem(dbContext, admin, user, changes);

            // Every case passes the administrator's name and the user's first and last names as
            // {0} to {2}, so the templates share those positions; Modify adds the value strings as
            // {3} and {4}, and the credential cases add the card display as {3}.
            switch(type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserAdd, admin.FullName, user.FirstName, user.LastName); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserDelete, admin.FullName, user.FirstName, user.LastName); break;
                // Reads the value strings from the entry just built, so it relies on
                // CreateNewLogItem having run first with the same changes; with Name changed from
                // Ann to Anna the slots hold "[ FirstName: Ann ]" and "[ FirstName: Anna ]".
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserModify, admin.FullName, user.FirstName, user.LastName, logEntry.OriginalValues, logEntry.NewValues); break;
                case ActivityType.RemoveCredential: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserCredentialDelete, admin.FullName, user.FirstName, user.LastName, card.FullDisplay); break;
                case ActivityType.AddCredential: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserCredentialAdd, admin.FullName, user.FirstName, user.LastName, card.FullDisplay); break;
                case ActivityType.EnableCredential: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserCredentialEnable, admin.FullName, user.FirstName, user.LastName, card.FullDisplay); break;
                case ActivityType.DisableCredential: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserCredentialDisable, admin.FullName, user.FirstName, user.LastName, card.FullDisplay); break;
                // An ActivityType meant for another entity, such as AddReader, still yields an
                // entry; its text names only the administrator.
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs adding, deleting or modifying a holiday, with the holiday as Source. Add and Delete
        /// need only the name; Modify needs changes to have anything to show in {2} and {3}.
        /// </summary>
        public static AdministrativeLogEntry HolidayActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Holiday holiday, DbEntityEntry<Holiday> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holiday, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayAdd, admin.FullName, holiday.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayDelete, admin.FullName, holiday.Name); break;
                // If only Name changed from Old to New, the before and after arguments are "[
                // Name: Old ]" and "[ Name: New ]"; unchanged properties never appear.
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayModify, admin.FullName, holiday.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }
        /// <summary>
        /// Logs a user joining or leaving a partition. The partition, not the user, is the Source,
        /// and no change entry is passed, so the value strings are empty and the user appears only
        /// through its names in the text.
        /// </summary>
        public static AdministrativeLogEntry PartitionAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, User user, Partition partition)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, partition);

            switch (type)
            {
                case ActivityType.AddUser: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PartitionAddUser, admin.FullName, user.FirstName, user.LastName, partition.Name); break;
                case ActivityType.RemoveUser: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PartitionRemoveUser, admin.FullName, user.FirstName, user.LastName, partition.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs membership changes between a user and an access privilege group, with the group as
        /// Source. All six handled cases pass the same four arguments (administrator, first name,
        /// last name, group name), so only the template differs between them.
        /// </summary>
        public static AdministrativeLogEntry AccessGroupAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, User user, AccessPrivilegeGroup group)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, group);

            switch (type)
            {
                case ActivityType.AddUser: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupAddUser, admin.FullName, user.FirstName, user.LastName, group.Name); break;
                case ActivityType.RemoveUser: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupRemoveUser, admin.FullName, user.FirstName, user.LastName, group.Name); break;
                case ActivityType.AddReader: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupAddReader, admin.FullName, user.FirstName, user.LastName, group.Name); break;
                case ActivityType.RemoveReader: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupRemoveReader, admin.FullName, user.FirstName, user.LastName, group.Name); break;
                case ActivityType.AddFloor: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupAddFloor, admin.FullName, user.FirstName, user.LastName, group.Name); break;
                case ActivityType.RemoveFloor: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupRemoveFloor, admin.FullName, user.FirstName, user.LastName, group.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs a holiday being added to or removed from a holiday user group, or the time zone
        /// used for that holiday in the group being changed. tz is read only in the ChangeTimeZone
        /// case, where its name is {1} ahead of the holiday and group names; the other cases may
        /// leave it out.
        /// </summary>
        public static AdministrativeLogEntry HolidayUserGroupAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayUserGroup group, Holiday holiday, HolidayUserGroupTimeZone tz = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, group);

            switch (type)
            {
                case ActivityType.AddHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayUserGroupAddHoliday, admin.FullName, holiday.Name, group.Name); break;
                case ActivityType.RemoveHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayUserGroupRemoveHoliday, admin.FullName, holiday.Name, group.Name); break;
                // Here the time zone name comes before the holiday and group names, so this
                // template's placeholders run in a different order from the add and remove ones.
                case ActivityType.ChangeTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayUserGroupChangeTimeZone, admin.FullName, tz.Name, holiday.Name, group.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Floor-group counterpart of the user-group method, with the same argument order and the
        /// group as Source; tz is read only when the type is ChangeTimeZone.
        /// </summary>
        public static AdministrativeLogEntry HolidayFloorGroupAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayFloorGroup group, Holiday holiday, HolidayFloorGroupTimeZone tz = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, group);

            switch (type)
            {
                case ActivityType.AddHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayFloorGroupAddHoliday, admin.FullName, holiday.Name, group.Name); break;
                case ActivityType.RemoveHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayFloorGroupRemoveHoliday, admin.FullName, holiday.Name, group.Name); break;
                case ActivityType.ChangeTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayFloorGroupChangeTimeZone, admin.FullName, tz.Name, holiday.Name, group.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Overload for holiday IO groups that takes no time zone; it handles only RemoveHoliday,
        /// and every other type, including AddHoliday, gets the UnknownOperationType text.
        /// </summary>
        public static AdministrativeLogEntry HolidayIOGroupAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayIOGroup group, Holiday holiday)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, group);

            switch (type)
            {
                case ActivityType.RemoveHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayIOGroupRemoveHoliday, admin.FullName, holiday.Name, group.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Input time zone overload: the static type of tz selects the ChangeInputTimeZone
        /// template. Because this and the output overload both end in a reference-type parameter, a
        /// bare null literal would match both and not compile, so callers pass a typed variable or
        /// a cast.
        /// </summary>
        public static AdministrativeLogEntry HolidayIOGroupAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayIOGroup group, Holiday holiday, HolidayInputGroupTimeZone tz)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, group);

            switch(type)
            {
                case ActivityType.AddHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayIOGroupAddHoliday, admin.FullName, holiday.Name, group.Name); break;
                case ActivityType.RemoveHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayIOGroupRemoveHoliday, admin.FullName, holiday.Name, group.Name); break;
                // A null tz is written as "None", so clearing the input time zone for a holiday
                // still produces a readable entry instead of reading Name from nothing.
                case ActivityType.ChangeTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayIOGroupChangeInputTimeZone, admin.FullName, tz == null ? "None" : tz.Name, holiday.Name, group.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Output counterpart of the overload above: the add and remove cases are the same, and
        /// ChangeTimeZone uses the output template, again writing "None" when tz is null.
        /// </summary>
        public static AdministrativeLogEntry HolidayIOGroupAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayIOGroup group, Holiday holiday, HolidayOutputGroupTimeZone tz)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, group);

            switch (type)
            {
                case ActivityType.AddHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayIOGroupAddHoliday, admin.FullName, holiday.Name, group.Name); break;
                case ActivityType.RemoveHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayIOGroupRemoveHoliday, admin.FullName, holiday.Name, group.Name); break;
                case ActivityType.ChangeTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayIOGroupChangeOutputTimeZone, admin.FullName, tz == null ? "None" : tz.Name, holiday.Name, group.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Door-group version of the holiday assignment log, with the group as Source; tz is read
        /// only for ChangeTimeZone.
        /// </summary>
        public static AdministrativeLogEntry HolidayDoorGroupAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayDoorGroup group, Holiday holiday, HolidayDoorGroupTimeZone tz = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, group);

            switch (type)
            {
                case ActivityType.AddHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayDoorGroupAddHoliday, admin.FullName, holiday.Name, group.Name); break;
                case ActivityType.RemoveHoliday: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayDoorGroupRemoveHoliday, admin.FullName, holiday.Name, group.Name); break;
                case ActivityType.ChangeTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.HolidayDoorGroupChangeTimeZone, admin.FullName, tz.Name, holiday.Name, group.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }
        /// <summary>
        /// Logs a login attempt with the address it came from. It does not go through
        /// CreateNewLogItem, so no Source and no value strings are set on this entry.
        /// </summary>
        public static AdministrativeLogEntry AdministratorLoginActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, string loginAddress)
        {
            // With no session there is no customer or administrator to attribute the attempt to,
            // so nothing is added and the caller receives null, which it must check before using
            // the result.
            if (admin == null) return null; 

            // Only the session's ids and the UTC time are set here; the other properties keep
            // whatever the AdministrativeLogEntry constructor gives them.
            var logEntry = new AdministrativeLogEntry { ChangedOn = DateTime.UtcNow, CustomerId = admin.CustomerId, AdministratorId = admin.AdministratorId };
            // Added before the message is chosen; the switch below fills LogEntry on this same
            // tracked object.
            dbContext.AdministrativeLog.Add(logEntry);

            switch (type)
            {
                // Login templates take the session's UserName and the address, where the other
                // methods pass FullName.
                case ActivityType.LoginSuccess: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorLoginSuccessfull, admin.UserName, loginAddress); break;
                case ActivityType.LoginFailed: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorLoginFailed, admin.UserName, loginAddress); break;
                // The fallback also passes UserName and the address, while the other methods'
                // fallbacks pass FullName alone.
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.UserName, loginAddress); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs a permission being granted to or removed from another administrator. It uses the
        /// id-based CreateNewLogItem overload with the session's ids, which produces the same entry
        /// as the session overload; the target administrator is Source, and permission is formatted
        /// through its ToString.
        /// </summary>
        public static AdministrativeLogEntry AdministratorPermissionActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession session, Permissions permission, Administrator administrator)
        {
            var logEntry = CreateNewLogItem(dbContext, session.CustomerId, session.AdministratorId, administrator);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorAddPermission, session.FullName, permission, administrator.FullName); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorRemovePermission, session.FullName, permission, administrator.FullName); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, session.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs changes to an administrator account, with that account as Source. Add, Delete and
        /// Modify format first and last names separately; ChangePassword uses FullName and its
        /// template receives no value strings.
        /// </summary>
        public static AdministrativeLogEntry AdministratorActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession session, Administrator administrator, DbEntityEntry<Administrator> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, session.CustomerId, session.AdministratorId, administrator, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorAdd, session.FullName, administrator.FirstName, administrator.LastName); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorDelete, session.FullName, administrator.FirstName, administrator.LastName); break;
                // As elsewhere, the value strings come from the change entry handed to
                // CreateNewLogItem above and are empty when none was given.
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorModify, session.FullName, administrator.FirstName, administrator.LastName, logEntry.OriginalValues, logEntry.NewValues); break;   
                case ActivityType.ChangePassword: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorChangePassword, session.FullName, administrator.FullName); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, session.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs an administrator overriding or resuming a panel input; the input configuration is
        /// Source and its Name is {1}.
        /// </summary>
        public static AdministrativeLogEntry AdministratorOverrideInputActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, PanelInputConfiguration input)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, input);

            switch (type)
            {
                case ActivityType.OverrideInput: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorOverrideInput, admin.FullName, input.Name); break;
                case ActivityType.ResumeInput: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorResumeInput, admin.FullName, input.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Relay counterpart of the input override method, with the relay configuration as Source
        /// and its Name as {1}.
        /// </summary>
        public static AdministrativeLogEntry AdministratorOverrideRelayActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, PanelRelayConfiguration relay)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, relay);

            switch (type)
            {
                case ActivityType.OverrideRelay: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorOverrideRelay, admin.FullName, relay.Name); break;
                case ActivityType.ResumeRelay: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorResumeRelay, admin.FullName, relay.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs a manual door command with the door as Source. overrideMode and mode appear only in
        /// the OverrideDoor template as {2} and {3}, formatted through their ToString; ResumeDoor
        /// and PulseDoor name just the door.
        /// </summary>
        public static AdministrativeLogEntry AdministratorOverrideActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Door door, OverrideTypes overrideMode, DoorTimeZoneMode mode)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, door);

            switch (type)
            {
                case ActivityType.OverrideDoor: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorOverrideDoor, admin.FullName, door.Name, overrideMode, mode); break;
                case ActivityType.ResumeDoor: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorResumeDoor, admin.FullName, door.Name); break;
                case ActivityType.PulseDoor: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorPulseDoor, admin.FullName, door.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Floor overload of the override log: the floor, not the elevator, is the Source, and the
        /// elevator's name is the last argument, {4} for OverrideFloor and {2} for ResumeFloor.
        /// </summary>
        public static AdministrativeLogEntry AdministratorOverrideActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Elevator elevator, Floor floor, OverrideTypes overrideMode, FloorTimeZoneMode mode)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, floor);

            switch (type)
            {
                case ActivityType.OverrideFloor: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorOverrideFloor, admin.FullName, floor.Name, overrideMode, mode, elevator.Name); break;
                case ActivityType.ResumeFloor: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AdministratorResumeFloor, admin.FullName, floor.Name, elevator.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs setting or clearing an emergency security level on a door. It takes no
        /// ActivityType; the level alone chooses the template, and the door is Source.
        /// </summary>
        public static AdministrativeLogEntry AdministratorEmergencyLockdownActivity(this MainDatabaseContext dbContext, IAdminSession admin, Door door, int level)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, door);

            // Any level above zero counts as setting one, so 2 gives the set template with 2 as
            // {2}; zero or a negative value gives the resume template, which carries no level.
            if (level > 0) 
                logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorSetEmergencySecurityLevel, admin.FullName, door.Name, level);
            else
                logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorResumeEmergencySecurityLevel, admin.FullName, door.Name);

            return logEntry;
        }

        /// <summary>
        /// Generic so the typed change entry of any HardwarePanel subtype can be passed straight
        /// through; T must also meet CreateNewLogItem's class and IActor constraints. The
        /// DisconnectAll and UpdateAll templates omit the panel name, yet a panel is still required
        /// here because it becomes the Source.
        /// </summary>
        public static AdministrativeLogEntry PanelActivity<T>(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, T panel, DbEntityEntry<T> changes = null) where T : HardwarePanel
        {
            var logEntry = CreateNewLogItem(dbContext, admin, panel, changes);
            
            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorPanelAdd, admin.FullName, panel.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorPanelDelete, admin.FullName, panel.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorPanelModify, admin.FullName, panel.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                case ActivityType.Disconnect: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorPanelDisconnect, admin.FullName, panel.Name); break;
                case ActivityType.DisconnectAll: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorPanelAllDisconnect, admin.FullName); break;
                case ActivityType.Update: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorPanelUpdate, admin.FullName, panel.Name); break;
                case ActivityType.UpdateAll: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorPanelAllUpdate, admin.FullName); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs floor records, with the floor as Source; Modify shows only the properties that
        /// differ between the entry's original and current values.
        /// </summary>
        public static AdministrativeLogEntry FloorActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Floor floor, DbEntityEntry<Floor> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, floor, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorAdd, admin.FullName, floor.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorDelete, admin.FullName, floor.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorModify, admin.FullName, floor.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            } 

            return logEntry;
        }

        /// <summary>
        /// Elevator counterpart of FloorActivity, with the elevator as Source and the same three
        /// handled types.
        /// </summary>
        public static AdministrativeLogEntry ElevatorActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Elevator elevator, DbEntityEntry<Elevator> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, elevator, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ElevatorAdd, admin.FullName, elevator.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ElevatorDelete, admin.FullName, elevator.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ElevatorModify, admin.FullName, elevator.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Generic over DoorBase subtypes for the same reason as PanelActivity: CreateNewLogItem
        /// infers TEntity from both source and changes, so the change entry must carry the exact
        /// entity type.
        /// </summary>
        public static AdministrativeLogEntry DoorActivity<DT>(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, DT door, DbEntityEntry<DT> changes = null) where DT : DoorBase
        {
            var logEntry = CreateNewLogItem(dbContext, admin, door, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorAdd, admin.FullName, door.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorDelete, admin.FullName, door.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorModify, admin.FullName, door.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs holiday user group records themselves, as opposed to the assignment methods above,
        /// which log holidays being put into or taken out of a group.
        /// </summary>
        public static AdministrativeLogEntry HolidayUserGroupActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayUserGroup holidayUserGroup, DbEntityEntry<HolidayUserGroup> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayUserGroup, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserHolidayGroupAdd, admin.FullName, holidayUserGroup.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserHolidayGroupDelete, admin.FullName, holidayUserGroup.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserHolidayGroupModify, admin.FullName, holidayUserGroup.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Writes input-group wording for a HolidayIOGroup. The next method takes the same entity
        /// type but writes output-group wording, so the method the caller picks is what decides
        /// which wording is stored.
        /// </summary>
        public static AdministrativeLogEntry HolidayDeviceGroupActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayIOGroup holidayDeviceGroup, DbEntityEntry<HolidayIOGroup> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayDeviceGroup, changes);

            switch(type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputHolidayGroupAdd, admin.FullName, holidayDeviceGroup.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputHolidayGroupDelete, admin.FullName, holidayDeviceGroup.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputHolidayGroupModify, admin.FullName, holidayDeviceGroup.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Output-group wording for a HolidayIOGroup; the data handled is the same as in
        /// HolidayDeviceGroupActivity, only the templates differ.
        /// </summary>
        public static AdministrativeLogEntry HolidayOutputGroupActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayIOGroup holidayOutputGroup, DbEntityEntry<HolidayIOGroup> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayOutputGroup, changes);

            switch(type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputHolidayGroupAdd, admin.FullName, holidayOutputGroup.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputHolidayGroupDelete, admin.FullName, holidayOutputGroup.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputHolidayGroupModify, admin.FullName, holidayOutputGroup.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs holiday floor group records, with the group as Source and the usual add, delete and
        /// modify cases.
        /// </summary>
        public static AdministrativeLogEntry HolidayFloorGroupActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayFloorGroup holidayFloorGroup, DbEntityEntry<HolidayFloorGroup> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayFloorGroup, changes);

            switch(type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorHolidayGroupAdd, admin.FullName, holidayFloorGroup.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorHolidayGroupDelete, admin.FullName, holidayFloorGroup.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorHolidayGroupModify, admin.FullName, holidayFloorGroup.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs holiday door group records, mirroring the floor group method.
        /// </summary>
        public static AdministrativeLogEntry HolidayDoorGroupActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayDoorGroup holidayDoorGroup, DbEntityEntry<HolidayDoorGroup> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayDoorGroup, changes);

            switch(type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorHolidayGroupAdd, admin.FullName, holidayDoorGroup.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorHolidayGroupDelete, admin.FullName, holidayDoorGroup.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorHolidayGroupModify, admin.FullName, holidayDoorGroup.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs camera integrator records, with the integrator as Source and its Name as {1}.
        /// </summary>
        public static AdministrativeLogEntry CameraIntegratorActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, CameraIntegrator integrator, DbEntityEntry<CameraIntegrator> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, integrator, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CameraIntegratorAdd, admin.FullName, integrator.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CameraIntegratorDelete, admin.FullName, integrator.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CameraIntegratorModify, admin.FullName, integrator.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs the time zones used by holiday user groups, with the time zone record as Source.
        /// </summary>
        public static AdministrativeLogEntry HolidayUserTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayUserGroupTimeZone holidayUserTimeZone, DbEntityEntry<HolidayUserGroupTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayUserTimeZone, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserHolidayTimeZoneAdd, admin.FullName, holidayUserTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserHolidayTimeZoneDelete, admin.FullName, holidayUserTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserHolidayTimeZoneModify, admin.FullName, holidayUserTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs output holiday time zones; the same pattern as the user version, with output
        /// templates.
        /// </summary>
        public static AdministrativeLogEntry HolidayOutputTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayOutputGroupTimeZone holidayOutputTimeZone, DbEntityEntry<HolidayOutputGroupTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayOutputTimeZone, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputHolidayTimeZoneAdd, admin.FullName, holidayOutputTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputHolidayTimeZoneDelete, admin.FullName, holidayOutputTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputHolidayTimeZoneModify, admin.FullName, holidayOutputTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs input holiday time zones, with the input templates.
        /// </summary>
        public static AdministrativeLogEntry HolidayInputTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayInputGroupTimeZone holidayInputTimeZone, DbEntityEntry<HolidayInputGroupTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayInputTimeZone, changes);

            switch(type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputHolidayTimeZoneAdd, admin.FullName, holidayInputTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputHolidayTimeZoneDelete, admin.FullName, holidayInputTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputHolidayTimeZoneModify, admin.FullName, holidayInputTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs floor holiday time zones, with the floor templates.
        /// </summary>
        public static AdministrativeLogEntry HolidayFloorTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayFloorGroupTimeZone holidayFloorTimeZone, DbEntityEntry<HolidayFloorGroupTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayFloorTimeZone, changes);

            switch(type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorHolidayTimeZoneAdd, admin.FullName, holidayFloorTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorHolidayTimeZoneDelete, admin.FullName, holidayFloorTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorHolidayTimeZoneModify, admin.FullName, holidayFloorTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs door holiday time zones, with the door templates.
        /// </summary>
        public static AdministrativeLogEntry HolidayDoorTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, HolidayDoorGroupTimeZone holidayDoorTimeZone, DbEntityEntry<HolidayDoorGroupTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, holidayDoorTimeZone, changes);

            switch(type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorHolidayTimeZoneAdd, admin.FullName, holidayDoorTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorHolidayTimeZoneDelete, admin.FullName, holidayDoorTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorHolidayTimeZoneModify, admin.FullName, holidayDoorTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs user time zone records; Modify relies on the change entry for its before and after
        /// text.
        /// </summary>
        public static AdministrativeLogEntry UserTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, UserTimeZone userTimeZone, DbEntityEntry<UserTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, userTimeZone, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserTimeZoneAdd, admin.FullName, userTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserTimeZoneDelete, admin.FullName, userTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UserTimeZoneModify, admin.FullName, userTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs output time zone records, with the output time zone as Source.
        /// </summary>
        public static AdministrativeLogEntry OutputTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, OutputTimeZone outputTimeZone, DbEntityEntry<OutputTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, outputTimeZone, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputTimeZoneAdd, admin.FullName, outputTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputTimeZoneDelete, admin.FullName, outputTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OutputTimeZoneModify, admin.FullName, outputTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs input time zone records, with the input time zone as Source.
        /// </summary>
        public static AdministrativeLogEntry InputTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, InputTimeZone inputTimeZone, DbEntityEntry<InputTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, inputTimeZone, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputTimeZoneAdd, admin.FullName, inputTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputTimeZoneDelete, admin.FullName, inputTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.InputTimeZoneModify, admin.FullName, inputTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs floor time zone records, with the floor time zone as Source.
        /// </summary>
        public static AdministrativeLogEntry FloorTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, FloorTimeZone floorTimeZone, DbEntityEntry<FloorTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, floorTimeZone, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorTimeZoneAdd, admin.FullName, floorTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorTimeZoneDelete, admin.FullName, floorTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.FloorTimeZoneModify, admin.FullName, floorTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs door time zone records, with the door time zone as Source.
        /// </summary>
        public static AdministrativeLogEntry DoorTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, DoorTimeZone doorTimeZone, DbEntityEntry<DoorTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, doorTimeZone, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorTimeZoneAdd, admin.FullName, doorTimeZone.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorTimeZoneDelete, admin.FullName, doorTimeZone.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.DoorTimeZoneModify, admin.FullName, doorTimeZone.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs partition records themselves; membership changes go through
        /// PartitionAssignmentActivity instead.
        /// </summary>
        public static AdministrativeLogEntry PartitionActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Partition record, DbEntityEntry<Partition> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, record, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PartitionAdd, admin.FullName, record.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PartitionDelete, admin.FullName, record.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PartitionModify, admin.FullName, record.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs reader assignments in an access privilege group together with user time zone names,
        /// which the caller supplies as plain strings. newTimeZoneName is read by the add and
        /// modify cases, oldTimeZoneName only by the modify case. changes has no default, so
        /// callers pass it explicitly even when there is nothing to compare.
        /// </summary>
        public static AdministrativeLogEntry AccessPrivilegeGroupReaderAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, AccessPrivilegeGroup accessPrivilegeGroup, DbEntityEntry<AccessPrivilegeGroup> changes, Reader reader, string oldTimeZoneName = null, string newTimeZoneName = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, accessPrivilegeGroup, changes);

            switch (type)
            {
                // RemoveReader and the add case pass the reader name before the group name, while
                // ModifyReaderUserTimeZone passes the group first, so each template's placeholders
                // must follow its own argument order.
                case ActivityType.RemoveReader: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupRemoveReader, admin.FullName, reader.Name, accessPrivilegeGroup.Name); break;
                case ActivityType.AddReaderWithUserTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupAddReader, admin.FullName, reader.Name, accessPrivilegeGroup.Name, newTimeZoneName); break;
                case ActivityType.ModifyReaderUserTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupModifyReader, admin.FullName, accessPrivilegeGroup.Name, reader.Name, oldTimeZoneName, newTimeZoneName); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Floor counterpart of the reader assignment method: the floor and group names are passed
        /// in the same per-case orders, and the time zone names are read the same way.
        /// </summary>
        public static AdministrativeLogEntry AccessPrivilegeGroupFloorAssignmentActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, AccessPrivilegeGroup accessPrivilegeGroup, DbEntityEntry<AccessPrivilegeGroup> changes, Floor floor, string oldTimeZoneName = null, string newTimeZoneName = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, accessPrivilegeGroup, changes);

            switch (type)
            {
                case ActivityType.RemoveFloor: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupRemoveFloor, admin.FullName, floor.Name, accessPrivilegeGroup.Name); break;
                case ActivityType.AddFloorWithUserTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupAddFloor, admin.FullName, floor.Name, accessPrivilegeGroup.Name, newTimeZoneName); break;
                case ActivityType.ModifyFloorUserTimeZone: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupModifyFloor, admin.FullName, accessPrivilegeGroup.Name, floor.Name, oldTimeZoneName, newTimeZoneName); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Handles only adding and deleting the group itself; any other type, Modify included, gets
        /// the fallback text, though value strings built from changes are still stored on the
        /// entry.
        /// </summary>
        public static AdministrativeLogEntry AccessPrivilegeGroupActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, AccessPrivilegeGroup accessPrivilegeGroup, DbEntityEntry<AccessPrivilegeGroup> changes = null, string deviceName = null, string oldTimeZoneName = null, string newTimeZoneName = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, accessPrivilegeGroup, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupAdd, admin.FullName, accessPrivilegeGroup.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AccessGroupDelete, admin.FullName, accessPrivilegeGroup.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs the custom user description fields, with the field as Source and its Name as {1}.
        /// </summary>
        public static AdministrativeLogEntry UserDescriptionFieldActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, UserDescriptionField userDescriptionField, DbEntityEntry<UserDescriptionField> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, userDescriptionField, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CustomFieldAdd, admin.FullName, userDescriptionField.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CustomFieldDelete, admin.FullName, userDescriptionField.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CustomFieldModify, admin.FullName, userDescriptionField.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Options of a description field have only Add and Delete cases; any other type falls to
        /// the unknown-operation text.
        /// </summary>
        public static AdministrativeLogEntry UserDescriptionOptionActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, UserDescriptionFieldOption userDescriptionFieldOption, DbEntityEntry<UserDescriptionFieldOption> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, userDescriptionFieldOption, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CustomFieldOptionAdd, admin.FullName, userDescriptionFieldOption.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CustomFieldOptionDelete, admin.FullName, userDescriptionFieldOption.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs area records, with the area as Source.
        /// </summary>
        public static AdministrativeLogEntry AreaActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Area area, DbEntityEntry<Area> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, area, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AreaAdd, admin.FullName, area.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AreaDelete, admin.FullName, area.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.AreaModify, admin.FullName, area.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs site records, with the site as Source.
        /// </summary>
        public static AdministrativeLogEntry SiteActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Site site, DbEntityEntry<Site> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, site, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.SiteAdd, admin.FullName, site.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.SiteDelete, admin.FullName, site.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.SiteModify, admin.FullName, site.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs reader records, with the reader as Source; assignments of readers to access groups
        /// are logged elsewhere.
        /// </summary>
        public static AdministrativeLogEntry ReaderActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Reader reader, DbEntityEntry<Reader> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, reader, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ReaderAdd, admin.FullName, reader.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ReaderDelete, admin.FullName, reader.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ReaderModify, admin.FullName, reader.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs a one-time run time zone attached to a floor. The floor name is {2} in every
        /// handled template, and Modify shifts the value strings to {3} and {4}.
        /// </summary>
        public static AdministrativeLogEntry OneTimeRunTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, FloorOneTimeRunTimeZone otr, DbEntityEntry<FloorOneTimeRunTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, otr, changes);

            // If the Floor navigation is null the text uses "Unknown" rather than reading a name
            // from it.
            var floorName = otr.Floor == null ? "Unknown" : otr.Floor.Name;

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OneTimeRunTimeZoneAdd, admin.FullName, otr.Name, floorName); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OneTimeRunTimeZoneDelete, admin.FullName, otr.Name, floorName); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OneTimeRunTimeZoneModify, admin.FullName, otr.Name, floorName, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Door overload of the one-time run log; it shares the templates with the floor overload
        /// and puts the door name where the floor name went.
        /// </summary>
        public static AdministrativeLogEntry OneTimeRunTimeZoneActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, DoorOneTimeRunTimeZone otr, DbEntityEntry<DoorOneTimeRunTimeZone> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, otr, changes);

            // Same fallback as the floor overload: a null Door gives "Unknown".
            var doorName = otr.Door == null ? "Unknown" : otr.Door.Name;

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OneTimeRunTimeZoneAdd, admin.FullName, otr.Name, doorName); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OneTimeRunTimeZoneDelete, admin.FullName, otr.Name, doorName); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.OneTimeRunTimeZoneModify, admin.FullName, otr.Name, doorName, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs customer records. The ids still come from the session, so the entry belongs to the
        /// acting administrator's customer even when a different customer is the Source.
        /// </summary>
        public static AdministrativeLogEntry CustomerActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Customer Customer, DbEntityEntry<Customer> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, Customer, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CustomerAdd, admin.FullName, Customer.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CustomerDelete, admin.FullName, Customer.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.CustomerModify, admin.FullName, Customer.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs action plans, their changes and their execution, with the plan as Source.
        /// </summary>
        public static AdministrativeLogEntry ActionPlanActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, ActionPlan actionPlan, DbEntityEntry<ActionPlan> changes = null)
        {
            // The override replaces a changed Contents value with "[Hidden]" on both sides, so an
            // edit that only touches Contents is stored as "[ Contents: [Hidden] ]" before and
            // after; an unchanged Contents does not appear at all.
            var logEntry = CreateNewLogItem(dbContext, admin, actionPlan, changes, new Dictionary<string, object> { { "Contents", "[Hidden]" } });

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ActionPlanAdd, admin.FullName, actionPlan.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ActionPlanDelete, admin.FullName, actionPlan.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ActionPlanModify, admin.FullName, actionPlan.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                // Execute records a run of the plan and reads no change data.
                case ActivityType.Execute: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ActionPlanExecute, admin.FullName, actionPlan.Name); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs action plan triggers, with no masking of their values.
        /// </summary>
        public static AdministrativeLogEntry ActionPlanTriggerActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, ActionPlanTrigger actionPlanTrigger, DbEntityEntry<ActionPlanTrigger> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, actionPlanTrigger, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ActionPlanTriggerAdd, admin.FullName, actionPlanTrigger.Name); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ActionPlanTriggerDelete, admin.FullName, actionPlanTrigger.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.ActionPlanTriggerModify, admin.FullName, actionPlanTrigger.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs security level edits. There is no switch: Modify gets the real template and every
        /// other type the fallback.
        /// </summary>
        public static AdministrativeLogEntry SecurityLevelActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, SecurityLevel securityLevel, DbEntityEntry<SecurityLevel> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, securityLevel, changes);

            // The level's name is shown with its number appended, so Name "Lockdown" and Level 3
            // format as "Lockdown(3)".
            if (type == ActivityType.Modify)
                logEntry.LogEntry = string.Format(AdministrativeLogMessages.SecurityLevelModify, admin.FullName, securityLevel.Name + "(" + securityLevel.Level + ")", logEntry.OriginalValues, logEntry.NewValues);
            else
                logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName);

            return logEntry;
        }

        /// <summary>
        /// Logs panel input configuration records, with the configuration as Source.
        /// </summary>
        public static AdministrativeLogEntry PanelInputConfigurationActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, PanelInputConfiguration panelInputConfiguration, DbEntityEntry<PanelInputConfiguration> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, panelInputConfiguration, changes);

            string panelInputConfigurationName = null;
            // The displayed name is taken from whichever of the two tested subtypes the object is,
            // casting through object; any other subtype is logged as "Unknown".
            if (panelInputConfiguration is ODMInputConfiguration)
            {
                panelInputConfigurationName = ((ODMInputConfiguration)(object)panelInputConfiguration).Name;
            }
            else if (panelInputConfiguration is IOInputConfiguration)
            {
                panelInputConfigurationName = ((IOInputConfiguration)(object)panelInputConfiguration).Name;
            }
            else
            {             
                panelInputConfigurationName = "Unknown";
            }

            // The templates use the resolved name rather than reading a name from the base type
            // directly.
            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PanelInputConfigurationAdd, admin.FullName, panelInputConfigurationName); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PanelInputConfigurationDelete, admin.FullName, panelInputConfigurationName); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PanelInputConfigurationModify, admin.FullName, panelInputConfigurationName, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Relay counterpart of the input configuration method, resolving the name the same way.
        /// </summary>
        public static AdministrativeLogEntry PanelRelayConfigurationActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, PanelRelayConfiguration panelRelayConfiguration, DbEntityEntry<PanelRelayConfiguration> changes = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, panelRelayConfiguration, changes);

            string panelRelayConfigurationName = null;
            // Tests the two relay subtypes in turn; a configuration of neither type is named
            // "Unknown".
            if (panelRelayConfiguration is ODMRelayConfiguration)
            {
                panelRelayConfigurationName = ((ODMRelayConfiguration)(object)panelRelayConfiguration).Name;
            }
            else if(panelRelayConfiguration is IORelayConfiguration)
            {
                panelRelayConfigurationName = ((IORelayConfiguration)(object)panelRelayConfiguration).Name;
            }
            else
            {               
                panelRelayConfigurationName = "Unknown";
            }

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PanelRelayConfigurationAdd, admin.FullName, panelRelayConfigurationName); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PanelRelayConfigurationDelete, admin.FullName, panelRelayConfigurationName); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.PanelRelayConfigurationModify, admin.FullName, panelRelayConfigurationName, logEntry.OriginalValues, logEntry.NewValues); break;
                default: logEntry.LogEntry = string.Format(AdministrativeLogMessages.UnknownOperationType, admin.FullName); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs map records, with the map as Source. This switch has no fallback case, so for any
        /// type other than Add, Modify or Delete the entry is still queued and returned while
        /// LogEntry keeps whatever value the entry was built with.
        /// </summary>
        public static AdministrativeLogEntry MapActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Map map, DbEntityEntry<Map> changes = null, MapObject mapObject = null)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, map, changes);

            switch (type)
            {
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.MapAdd, admin.FullName, map.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.MapModify, admin.FullName, map.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.MapDelete, admin.FullName, map.Name); break;
            }

            return logEntry;
        }

        /// <summary>
        /// Logs an object placed on a map, with the map object as Source. changes is typed to
        /// MapObject, not Map, because it is compared against the map object; the map itself only
        /// supplies its name.
        /// </summary>
        public static AdministrativeLogEntry MapObjectActivity(this MainDatabaseContext dbContext, ActivityType type, IAdminSession admin, Map map, DbEntityEntry<MapObject> changes, MapObject mapObject)
        {
            var logEntry = CreateNewLogItem(dbContext, admin, mapObject, changes);

            switch (type)
            {
                // The object is identified by its Type and DeviceId, both formatted through
                // ToString, followed by the map name.
                case ActivityType.Add: logEntry.LogEntry = string.Format(AdministrativeLogMessages.MapObjectAdd, admin.FullName, mapObject.Type, mapObject.DeviceId, map.Name); break;
                case ActivityType.Modify: logEntry.LogEntry = string.Format(AdministrativeLogMessages.MapObjectModify, admin.FullName, mapObject.Type, mapObject.DeviceId, map.Name, logEntry.OriginalValues, logEntry.NewValues); break;
                case ActivityType.Delete: logEntry.LogEntry = string.Format(AdministrativeLogMessages.MapObjectDelete, admin.FullName, mapObject.Type, mapObject.DeviceId, map.Name); break;
          }

            return logEntry;
        }

        /// <summary>
        /// Reads the customer and administrator ids from the session and forwards to the id-based
        /// overload; the session is dereferenced here, so it must not be null.
        /// </summary>
        private static AdministrativeLogEntry CreateNewLogItem<TEntity>(this MainDatabaseContext dbContext, IAdminSession admin, TEntity source, DbEntityEntry<TEntity> changes = null, Dictionary<string, object> overrides = null) where TEntity : class, IActor
        {
            return CreateNewLogItem(dbContext, admin.CustomerId, admin.AdministratorId, source, changes, overrides);
        }

        /// <summary>
        /// Central builder that every logged activity except logins goes through. TEntity is
        /// inferred from source and changes together, so the change entry's type must match the
        /// entity exactly, and the IActor constraint decides which types can be stored as Source.
        /// </summary>
        private static AdministrativeLogEntry CreateNewLogItem<TEntity>(this MainDatabaseContext dbContext, int customerId, int adminId, TEntity source, DbEntityEntry<TEntity> changes = null, Dictionary<string, object> overrides = null) where TEntity : class, IActor
        {
            // Both dictionaries start empty and receive only properties whose values differ, keyed
            // by property name.
            var originalValues = new Dictionary<string, object>();
            var newValues = new Dictionary<string, object>();

            // Without a change entry no comparison is made, which is the normal case for Add,
            // Delete and assignment messages.
            if (changes != null)
            {
                ParseChanges(changes.OriginalValues, changes.CurrentValues, originalValues, newValues);
            }

            // Overrides only replace values already recorded as changed; a key that did not change
            // is never added, so masking cannot invent a change.
            if (overrides != null)
            {
                // replace any of the values in the paramater collection 

                foreach (var newValue in overrides)
                {
                    // Both sides get the same replacement, so the before and after strings show
                    // the same mask and neither real value.
                    if (newValues.Keys.Contains(newValue.Key)) newValues[newValue.Key] = newValue.Value;
                    if (originalValues.Keys.Contains(newValue.Key)) originalValues[newValue.Key] = newValue.Value;
                }
            }

            // ChangedOn is taken in UTC. The value strings are empty whenever changes is null;
            // with a change entry that has no differing property, LogChangesToString also returns
            // empty, so an unchanged Modify shows nothing in its two slots.
            var logEntry = new AdministrativeLogEntry
            {
                AdministratorId = adminId,
                ChangedOn = DateTime.UtcNow,
                CustomerId = customerId,
                OriginalValues = changes == null ? string.Empty : LogChangesToString(originalValues),
                NewValues = changes == null ? string.Empty : LogChangesToString(newValues),
                Source = source
            };

            // Add only queues the entry on the context; it is written in the same save as the
            // caller's own edits, and is lost if the context is discarded without saving.
            dbContext.AdministrativeLog.Add(logEntry);

            return logEntry;
        }

        /// <summary>
        /// Compares every property of the current values with the same-named original value and
        /// copies each differing pair into the two dictionaries. For original {Name: A, Enabled:
        /// true} and current {Name: B, Enabled: true} the dictionaries end up as {Name: A} and
        /// {Name: B}; properties null on both sides are skipped.
        /// </summary>
        private static void ParseChanges(DbPropertyValues originalValues, DbPropertyValues newValues, Dictionary<string, object> originalValuesDictionary, Dictionary<string, object> newValuesDictionary)
        {
            // With no property names there is nothing to compare, and the dictionaries stay empty.
            if (newValues.PropertyNames.Count() > 0)
            {
                foreach (var propName in newValues.PropertyNames)
                {
                    // A property that is null on both sides is treated as unchanged and skipped.
                    if ((newValues[propName] != null || originalValues[propName] != null))
                    {
                        // A complex property appears as a nested DbPropertyValues on both sides;
                        // its members are compared recursively and written into the same
                        // dictionaries under their own names, with no prefix from the outer
                        // property, so a complex Address with a changed City is logged as City.
                        if (originalValues[propName] != null && originalValues[propName].GetType() == typeof(DbPropertyValues)
                            && newValues[propName] != null && newValues[propName].GetType() == typeof(DbPropertyValues))
                        {
                            var originalValuesSubV = (DbPropertyValues)originalValues[propName];
                            var newValuesSubV = (DbPropertyValues)newValues[propName];


                            //recursive call (ex. the element is a complex type
                            ParseChanges(originalValuesSubV, newValuesSubV, originalValuesDictionary, newValuesDictionary);
                        }
                        else
                        {
                            // Scalars are read as boxed objects, so the comparison below uses
                            // object.Equals: 5 and 5 count as equal, while 5 and 6 are kept as a
                            // change.
                            var newVal = newValues[propName];
                            var oldVal = originalValues[propName];

                            // The first two clauses catch a change to or from null; Equals is
                            // reached only when both values are non-null, since the outer check
                            // already excluded both being null.
                            if ((newVal == null && oldVal != null) || (newVal != null && oldVal == null) || (!newVal.Equals(oldVal)))
                            {
                                // Dictionary.Add requires each name to be new, and names reached
                                // through recursion share one key space with the top-level names.
                                originalValuesDictionary.Add(propName, originalValues[propName]);
                                newValuesDictionary.Add(propName, newValues[propName]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a name-to-value dictionary into the bracketed text stored on the entry; values are
        /// formatted with their ToString through AppendFormat.
        /// </summary>
        private static string LogChangesToString(Dictionary<string, object> dbPropertyValues)
        {
            // An empty dictionary gives an empty string rather than "[ ]", which is also what a
            // Modify with no real change shows.
            if (dbPropertyValues.Count() == 0) return string.Empty;
            var sb = new StringBuilder("[");
            foreach (var propertyName in dbPropertyValues.Keys)
            {
                // Each pair is written as " name: value,"; a null value formats as nothing, giving
                // " Name: ,".
                sb.AppendFormat(" {0}: {1},", propertyName, dbPropertyValues[propertyName]);
            }
            // The early return guarantees at least one pair, so there is always a trailing comma
            // here to remove.
            sb.Remove(sb.Length - 1, 1);
            // A dictionary holding only Name A therefore becomes "[ Name: A ]".
            sb.Append(" ]");
            return sb.ToString();
        }
    }
}
