/*
 * Gathers shared database-level types. These are an actor contract with an id and name, enums for
 * trigger sources, panel kinds, action plan kinds and monitoring video and image settings, the
 * permission list, and LDAP conflict kinds. Each permission carries a Category attribute grouping
 * it as general, special, reporting or action plan. Permission numbers are explicit and do not
 * follow region order, so a reused number would make two permissions aliases of one value.
 */
using System;
using System.ComponentModel;

namespace ProtectorNet.Db
{
    /// <summary>
    /// An actor is an entity that can have actions performed on it.
    /// </summary>
    public interface IActor
    {
        int Id { get; }
        string Name { get; }
    }

    /// <summary>
    /// Explicit values 0 to 9; NotSet is zero, so it is the value of an unassigned TriggerType
    /// field.
    /// </summary>
    public enum TriggerType
    {
        NotSet = 0,
        Timer = 1,
        Door = 2,
        Reader = 3,
        Floor = 4,
        Input = 5,
        Output = 6,
        Panel = 7,
        UserDb = 8,
        Login = 9
    }

    /// <summary>
    /// Three panel families; Door is zero and so the default.
    /// </summary>
    public enum PanelClassification
    {
        Door = 0,
        Elevator = 1,
        IO = 2
    }

    /// <summary>
    /// System is zero and so the default; Trigger is one.
    /// </summary>
    public enum ActionPlanType
    {
        System = 0,
        Trigger = 1
    }

    /// <summary>
    /// Auto is zero, so an unset setting reads as Auto.
    /// </summary>
    public enum MonitoringVideoSetting
    {
        Auto = 0,
        Historical = 1,
        Live = 2,
        Disabled = 3
    }

    /// <summary>
    /// Auto is zero and so the default; Disabled is one.
    /// </summary>
    public enum MonitoringImageSetting
    {
        Auto = 0,
        Disabled = 1
    }

    /// <summary>
    /// Represents the different permissions in the software.
    /// </summary>
    public enum Permissions
    {
        /// <summary>
        /// None is zero, the value of a Permissions variable not yet set.
        /// </summary>
        [Category("None")]
        None = 0,

        #region Application

        /// <summary>
        /// The Category attribute, not the region, decides which group a permission is shown under.
        /// </summary>
        [Category("General Permissions")]
        Manage_Access_Privilege_Groups = 1,

        [Category("General Permissions")]
        Manage_Sites = 2,

        [Category("General Permissions")]
        Manage_Users = 3,

        [Category("General Permissions")]
        Manage_Doors = 4,

        [Category("General Permissions")]
        Manage_Elevators = 5,

        [Category("General Permissions")]
        Manage_Panels = 6,

        [Category("General Permissions")]
        Manage_Holidays = 7,


        [Category("General Permissions")]
        Manage_Door_TimeZones = 8,

        [Category("General Permissions")]
        Manage_Floor_TimeZones = 9,

        [Category("General Permissions")]
        Manage_Door_Holiday_Groups = 10,

        [Category("General Permissions")]
        Manage_OneTimeRun_TimeZones = 11,

        [Category("General Permissions")]
        Manage_Door_Holiday_TimeZones = 12,


        [Category("General Permissions")]
        Manage_Floor_Holiday_TimeZones = 13,

        [Category("General Permissions")]
        Manage_Floor_Holiday_Groups = 14,

        [Category("General Permissions")]
        Manage_User_Holiday_Groups = 15,

        [Category("General Permissions")]
        Manage_User_Holiday_TimeZones = 16,

        [Category("General Permissions")]
        Manage_User_TimeZones = 17,

        #endregion

        #region Status

        /// <summary>
        /// Every member of the Status region is categorized as a special permission, not under
        /// Status.
        /// </summary>
        [Category("Special Permissions")]
        Override_Door = 18,

        [Category("Special Permissions")]
        Pulse_Door = 19,

        [Category("Special Permissions")]
        Override_Output = 20,

        [Category("Special Permissions")]
        View_Status = 21,

        [Category("Special Permissions")]
        Update_Panel = 22,

        #endregion

        #region Reporting
        /// <summary>
        /// The Reporting region covers 23 to 29; later reporting permissions 38, 42 and 43 sit
        /// outside it.
        /// </summary>
        [Category("Reporting")]
        Reporting_UserList = 23,

        [Category("Reporting")]
        Reporting_DoorActivity = 24,

        [Category("Reporting")]
        Reporting_UserActivity = 25,

        [Category("Reporting")]
        Reporting_FloorActivity = 26,

        [Category("Reporting")]
        Reporting_Configuration = 27,

        [Category("Reporting")]
        Reporting_IO = 28,

        [Category("Reporting")]
        Reporting_UserTimeTracking = 29,

        #endregion



        /// <summary>
        /// Outside any region, between Reporting and Integration, yet numbered in sequence.
        /// </summary>
        [Category("Special Permissions")]
        Override_Floor = 30,

        #region Integration
        /// <summary>
        /// Managing cameras is a general permission, while viewing them is special; maps use the
        /// same split.
        /// </summary>
        [Category("General Permissions")]
        Manage_Cameras_And_Integration = 31,

        [Category("Special Permissions")]
        View_Cameras = 32,

        #endregion

        /// <summary>
        /// Values 33 to 39 sit outside any region and mix general permissions with one reporting
        /// permission.
        /// </summary>
        [Category("General Permissions")]
        Manage_Input_TimeZones = 33,

        [Category("General Permissions")]
        Manage_Output_TimeZones = 34,

        [Category("General Permissions")]
        Manage_Device_Holiday_Groups = 35,

        [Category("General Permissions")]
        Manage_Input_Holiday_TimeZones = 36,

        [Category("General Permissions")]
        Manage_Output_Holiday_TimeZones = 37,

        [Category("Reporting")]
        Reporting_APB = 38,

        [Category("General Permissions")]
        Manage_APB = 39,

        #region Action Plans
        /// <summary>
        /// This region also holds two Reporting-category permissions, 42 and 43.
        /// </summary>
        [Category("Action Plans")]
        Execute_Normal_Security_ActionPlans = 40,

        [Category("Action Plans")]
        Execute_High_Security_ActionPlans = 41,

        [Category("Reporting")]
        Reporting_ActionPlans = 42,

        [Category("Reporting")]
        Reporting_MonitoringModule = 43,

        #endregion
        #region Maps
        [Category("General Permissions")]
        Manage_Maps = 44,

        [Category("Special Permissions")]
        View_Maps = 45,
        #endregion
    }

    /// <summary>
    /// No explicit values: DuplicateReader is 0, DuplicateFloor 1, DuplicateCard 2.
    /// </summary>
    public enum LDAPConflictType
    {
        DuplicateReader,
        DuplicateFloor,
        DuplicateCard
    }
}
