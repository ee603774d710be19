/*
 * Names the kinds of activity that can be recorded: record edits, user, holiday, reader, floor and
 * credential changes, overrides and resumes, disconnects, updates, lockdown, logins and execution.
 */
namespace ProtectorNet.Data
{
    public enum ActivityType
    {
        /// <summary>
        /// No explicit values, so each member is numbered by position from zero; inserting one
        /// shifts every later number.
        /// </summary>
        Add,
        Modify,
        Delete,
        ChangeTimeZone,
        AddUser,
        AddHoliday,
        RemoveUser,
        RemoveHoliday,
        GenerateLicense,
        ChangePassword,
        AddReader,
        RemoveReader,
        OverrideDoor,
        ResumeDoor,
        PulseDoor,
        Disconnect,
        DisconnectAll,
        Update,
        UpdateAll,
        EnterEmergencyLockdown,
        ResumeEmergencyLockdown,
        OverrideRelay,
        ResumeRelay,
        OverrideInput,
        ResumeInput,
        LoginSuccess,
        LoginFailed,
        LogOff,
        OverrideFloor,
        ResumeFloor,
        AddFloor,
        RemoveFloor,
        RemoveCredential,
        AddCredential,
        EnableCredential,
        DisableCredential,
        ModifyFloorUserTimeZone,
        ModifyReaderUserTimeZone,
        AddFloorWithUserTimeZone,
        AddReaderWithUserTimeZone,
        AddFieldOption,
        RemoveFieldOption,
        Execute
    }
}
