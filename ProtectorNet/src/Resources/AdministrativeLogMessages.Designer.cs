using System.Runtime.CompilerServices;

namespace ProtectorNet.Resources
{
    /// <summary>
    /// Format strings of the administrative log entries that AdminLogFactory writes.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class AdministrativeLogMessages
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal AdministrativeLogMessages()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("ProtectorNet.Resources.AdministrativeLogMessages", typeof(AdministrativeLogMessages).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static string GetString([CallerMemberName] string name = null)
        {
            return ResourceManager.GetString(name, resourceCulture);
        }

        public static string AccessGroupAdd { get { return GetString(); } }
        public static string AccessGroupAddFloor { get { return GetString(); } }
        public static string AccessGroupAddReader { get { return GetString(); } }
        public static string AccessGroupAddUser { get { return GetString(); } }
        public static string AccessGroupDelete { get { return GetString(); } }
        public static string AccessGroupModifyFloor { get { return GetString(); } }
        public static string AccessGroupModifyReader { get { return GetString(); } }
        public static string AccessGroupRemoveFloor { get { return GetString(); } }
        public static string AccessGroupRemoveReader { get { return GetString(); } }
        public static string AccessGroupRemoveUser { get { return GetString(); } }
        public static string ActionPlanAdd { get { return GetString(); } }
        public static string ActionPlanDelete { get { return GetString(); } }
        public static string ActionPlanExecute { get { return GetString(); } }
        public static string ActionPlanModify { get { return GetString(); } }
        public static string ActionPlanTriggerAdd { get { return GetString(); } }
        public static string ActionPlanTriggerDelete { get { return GetString(); } }
        public static string ActionPlanTriggerModify { get { return GetString(); } }
        public static string AdministratorAdd { get { return GetString(); } }
        public static string AdministratorAddPermission { get { return GetString(); } }
        public static string AdministratorChangePassword { get { return GetString(); } }
        public static string AdministratorDelete { get { return GetString(); } }
        public static string AdministratorLoginFailed { get { return GetString(); } }
        public static string AdministratorLoginSuccessfull { get { return GetString(); } }
        public static string AdministratorModify { get { return GetString(); } }
        public static string AdministratorOverrideDoor { get { return GetString(); } }
        public static string AdministratorOverrideFloor { get { return GetString(); } }
        public static string AdministratorOverrideInput { get { return GetString(); } }
        public static string AdministratorOverrideRelay { get { return GetString(); } }
        public static string AdministratorPulseDoor { get { return GetString(); } }
        public static string AdministratorRemovePermission { get { return GetString(); } }
        public static string AdministratorResumeDoor { get { return GetString(); } }
        public static string AdministratorResumeFloor { get { return GetString(); } }
        public static string AdministratorResumeInput { get { return GetString(); } }
        public static string AdministratorResumeRelay { get { return GetString(); } }
        public static string AreaAdd { get { return GetString(); } }
        public static string AreaDelete { get { return GetString(); } }
        public static string AreaModify { get { return GetString(); } }
        public static string CameraIntegratorAdd { get { return GetString(); } }
        public static string CameraIntegratorDelete { get { return GetString(); } }
        public static string CameraIntegratorModify { get { return GetString(); } }
        public static string CustomFieldAdd { get { return GetString(); } }
        public static string CustomFieldDelete { get { return GetString(); } }
        public static string CustomFieldModify { get { return GetString(); } }
        public static string CustomFieldOptionAdd { get { return GetString(); } }
        public static string CustomFieldOptionDelete { get { return GetString(); } }
        public static string CustomerAdd { get { return GetString(); } }
        public static string CustomerDelete { get { return GetString(); } }
        public static string CustomerModify { get { return GetString(); } }
        public static string DatabasePurgeAdminLog { get { return GetString(); } }
        public static string DatabasePurgeNotifications { get { return GetString(); } }
        public static string DoorAdd { get { return GetString(); } }
        public static string DoorDelete { get { return GetString(); } }
        public static string DoorHolidayGroupAdd { get { return GetString(); } }
        public static string DoorHolidayGroupDelete { get { return GetString(); } }
        public static string DoorHolidayGroupModify { get { return GetString(); } }
        public static string DoorHolidayTimeZoneAdd { get { return GetString(); } }
        public static string DoorHolidayTimeZoneDelete { get { return GetString(); } }
        public static string DoorHolidayTimeZoneModify { get { return GetString(); } }
        public static string DoorModify { get { return GetString(); } }
        public static string DoorPanelAdd { get { return GetString(); } }
        public static string DoorPanelAllDisconnect { get { return GetString(); } }
        public static string DoorPanelAllUpdate { get { return GetString(); } }
        public static string DoorPanelDelete { get { return GetString(); } }
        public static string DoorPanelDisconnect { get { return GetString(); } }
        public static string DoorPanelModify { get { return GetString(); } }
        public static string DoorPanelUpdate { get { return GetString(); } }
        public static string DoorResumeEmergencySecurityLevel { get { return GetString(); } }
        public static string DoorSetEmergencySecurityLevel { get { return GetString(); } }
        public static string DoorTimeZoneAdd { get { return GetString(); } }
        public static string DoorTimeZoneDelete { get { return GetString(); } }
        public static string DoorTimeZoneModify { get { return GetString(); } }
        public static string ElevatorAdd { get { return GetString(); } }
        public static string ElevatorDelete { get { return GetString(); } }
        public static string ElevatorModify { get { return GetString(); } }
        public static string FloorAdd { get { return GetString(); } }
        public static string FloorDelete { get { return GetString(); } }
        public static string FloorHolidayGroupAdd { get { return GetString(); } }
        public static string FloorHolidayGroupDelete { get { return GetString(); } }
        public static string FloorHolidayGroupModify { get { return GetString(); } }
        public static string FloorHolidayTimeZoneAdd { get { return GetString(); } }
        public static string FloorHolidayTimeZoneDelete { get { return GetString(); } }
        public static string FloorHolidayTimeZoneModify { get { return GetString(); } }
        public static string FloorModify { get { return GetString(); } }
        public static string FloorTimeZoneAdd { get { return GetString(); } }
        public static string FloorTimeZoneDelete { get { return GetString(); } }
        public static string FloorTimeZoneModify { get { return GetString(); } }
        public static string HolidayAdd { get { return GetString(); } }
        public static string HolidayDelete { get { return GetString(); } }
        public static string HolidayDoorGroupAddHoliday { get { return GetString(); } }
        public static string HolidayDoorGroupChangeTimeZone { get { return GetString(); } }
        public static string HolidayDoorGroupRemoveHoliday { get { return GetString(); } }
        public static string HolidayFloorGroupAddHoliday { get { return GetString(); } }
        public static string HolidayFloorGroupChangeTimeZone { get { return GetString(); } }
        public static string HolidayFloorGroupRemoveHoliday { get { return GetString(); } }
        public static string HolidayIOGroupAddHoliday { get { return GetString(); } }
        public static string HolidayIOGroupChangeInputTimeZone { get { return GetString(); } }
        public static string HolidayIOGroupChangeOutputTimeZone { get { return GetString(); } }
        public static string HolidayIOGroupRemoveHoliday { get { return GetString(); } }
        public static string HolidayModify { get { return GetString(); } }
        public static string HolidayUserGroupAddHoliday { get { return GetString(); } }
        public static string HolidayUserGroupChangeTimeZone { get { return GetString(); } }
        public static string HolidayUserGroupRemoveHoliday { get { return GetString(); } }
        public static string InputHolidayGroupAdd { get { return GetString(); } }
        public static string InputHolidayGroupDelete { get { return GetString(); } }
        public static string InputHolidayGroupModify { get { return GetString(); } }
        public static string InputHolidayTimeZoneAdd { get { return GetString(); } }
        public static string InputHolidayTimeZoneDelete { get { return GetString(); } }
        public static string InputHolidayTimeZoneModify { get { return GetString(); } }
        public static string InputTimeZoneAdd { get { return GetString(); } }
        public static string InputTimeZoneDelete { get { return GetString(); } }
        public static string InputTimeZoneModify { get { return GetString(); } }
        public static string MapAdd { get { return GetString(); } }
        public static string MapDelete { get { return GetString(); } }
        public static string MapModify { get { return GetString(); } }
        public static string MapObjectAdd { get { return GetString(); } }
        public static string MapObjectDelete { get { return GetString(); } }
        public static string MapObjectModify { get { return GetString(); } }
        public static string OneTimeRunTimeZoneAdd { get { return GetString(); } }
        public static string OneTimeRunTimeZoneDelete { get { return GetString(); } }
        public static string OneTimeRunTimeZoneModify { get { return GetString(); } }
        public static string OutputHolidayGroupAdd { get { return GetString(); } }
        public static string OutputHolidayGroupDelete { get { return GetString(); } }
        public static string OutputHolidayGroupModify { get { return GetString(); } }
        public static string OutputHolidayTimeZoneAdd { get { return GetString(); } }
        public static string OutputHolidayTimeZoneDelete { get { return GetString(); } }
        public static string OutputHolidayTimeZoneModify { get { return GetString(); } }
        public static string OutputTimeZoneAdd { get { return GetString(); } }
        public static string OutputTimeZoneDelete { get { return GetString(); } }
        public static string OutputTimeZoneModify { get { return GetString(); } }
        public static string PanelInputConfigurationAdd { get { return GetString(); } }
        public static string PanelInputConfigurationDelete { get { return GetString(); } }
        public static string PanelInputConfigurationModify { get { return GetString(); } }
        public static string PanelRelayConfigurationAdd { get { return GetString(); } }
        public static string PanelRelayConfigurationDelete { get { return GetString(); } }
        public static string PanelRelayConfigurationModify { get { return GetString(); } }
        public static string PartitionAdd { get { return GetString(); } }
        public static string PartitionAddUser { get { return GetString(); } }
        public static string PartitionDelete { get { return GetString(); } }
        public static string PartitionModify { get { return GetString(); } }
        public static string PartitionRemoveUser { get { return GetString(); } }
        public static string ReaderAdd { get { return GetString(); } }
        public static string ReaderDelete { get { return GetString(); } }
        public static string ReaderModify { get { return GetString(); } }
        public static string SecurityLevelModify { get { return GetString(); } }
        public static string SiteAdd { get { return GetString(); } }
        public static string SiteDelete { get { return GetString(); } }
        public static string SiteModify { get { return GetString(); } }
        public static string UnknownOperationType { get { return GetString(); } }
        public static string UserAdd { get { return GetString(); } }
        public static string UserCredentialAdd { get { return GetString(); } }
        public static string UserCredentialDelete { get { return GetString(); } }
        public static string UserCredentialDisable { get { return GetString(); } }
        public static string UserCredentialEnable { get { return GetString(); } }
        public static string UserDelete { get { return GetString(); } }
        public static string UserHolidayGroupAdd { get { return GetString(); } }
        public static string UserHolidayGroupDelete { get { return GetString(); } }
        public static string UserHolidayGroupModify { get { return GetString(); } }
        public static string UserHolidayTimeZoneAdd { get { return GetString(); } }
        public static string UserHolidayTimeZoneDelete { get { return GetString(); } }
        public static string UserHolidayTimeZoneModify { get { return GetString(); } }
        public static string UserModify { get { return GetString(); } }
        public static string UserTimeZoneAdd { get { return GetString(); } }
        public static string UserTimeZoneDelete { get { return GetString(); } }
        public static string UserTimeZoneModify { get { return GetString(); } }
    }
}
