/*
 * Shared enumerations for panel, door, reader, elevator and I/O event codes, device and mode
 * selections, and card formats. Members carry explicit numbers, often with gaps, so casting an int
 * gives the member with that number, not the one at that position. Description attributes give
 * display text, and the two time zone mode enums also attach a colour to each member through
 * MappedToColor. The byte-backed event enums reuse the same small numbers, so a code only has
 * meaning together with the enum it is read as.
 */
namespace ProtectorNet {

    using System;
    using System.ComponentModel;

    /// <summary>
    /// No member has the value 1, so casting 1 to AESMode yields a value that matches neither
    /// member.
    /// </summary>
    public enum AESMode : int {

        [Description("No Encryption")]
        Disabled = 0,
        [Description("256bit AES")]
        Enabled256Bit = 2,
    }

    public enum HTTPServerRunMode : int {

        [Description("Disabled")]
        Disabled = 0,
        [Description("Always On")]
        AlwaysOn = 1,
        [Description("On While Panel Logged Off")]
        OnWhilePanelLoggedOff = 2,
        [Description("On, Shutdown after 10min")]
        OnFor10Minutes = 3,
    }

    public enum HttpRequestType : int {
        GET = 0,
        PUT = 1,
        POST = 2,
        OPTIONS = 3,
        DELETE = 4,
    }

    /// <summary>
    /// Codes come in blocks: 0–3 for online and handle, then 10–12 state, 50–52 tamper and 100–102
    /// activator. Each later block runs unknown, not, active in that order, so 51 is DoorTamperNot.
    /// </summary>
    public enum AperioDoorEvent : int {
        DoorOffline = 0,
        DoorOnline = 1,
        DoorHandleNotUSed = 2,
        DoorHandleUsed = 3,
        DoorStateUnknown = 10,
        DoorStateNotUsed = 11,
        DoorStateUsed = 12,
        DoorTamperUnknown = 50,
        DoorTamperNot = 51,
        DoorTampered = 52,
        DoorActivatorUnknown = 100,
        DoorActivatorNotActive = 101,
        DoorActivatorActive = 102,
    }

    public enum AperioLockEvent : int {
        LockUnknown = 0,
        LockUnlocked = 1,
        LockLocked = 2,
        LockSecured = 3,
        LockJammed = 4,
    }

    /// <summary>
    /// Values are sparse (1, 17–23, 65); any other number cast here has no name.
    /// </summary>
    public enum AperioStateEvent : int {
        Restated = 1,
        BatteryFlat = 17,
        BatteryLow = 18,
        BatteryOK = 19,
        DeviceOffline = 20,
        DeviceOnline = 21,
        RadioDisturbanceDetected = 22,
        RatioDisturbanceCleared = 23,
        WatchDogReset = 65,
    }

    public enum AuthenticationMethod : int {
        Local = 0,
        Ldap = 1,
    }

    /// <summary>
    /// Each card bit length has its own enum starting at 0, so the same stored number picks a
    /// different format in each enum; the bit length must be known to read it.
    /// </summary>
    public enum CardFormat26Bit : int {

        [Description("HID 26bit (Industry Standard)")]
        HIDStandard = 0,
    }

    public enum CardFormat32Bit : int {

        [Description("Kantech")]
        Kantech = 0,
    }

    public enum CardFormat33Bit : int {

        [Description("DSX")]
        DSX = 0,
    }

    public enum CardFormat34Bit : int {

        [Description("HID Standard")]
        HID = 0,
        [Description("HID C10001")]
        HIDC10001 = 1,
    }

    public enum CardFormat35Bit : int {

        [Description("XceedID")]
        XceedID = 0,
    }

    public enum CardFormat36Bit : int {

        [Description("Keyscan Indala")]
        KeyscanIndala = 0,
        [Description("Verex G-Prox")]
        VerexGProx = 1,
    }

    public enum CardFormat37Bit : int {

        [Description("XceedID")]
        XceedID = 0,
        [Description("Fairways")]
        Fairways = 1,
        [Description("Indala")]
        Indala = 2,
    }

    public enum CardFormat39Bit : int {

        [Description("Kantech XSF")]
        KantechXSF = 0,
    }

    /// <summary>
    /// Success is 4, not 0, so default(CommandDeniedReason) and an unset field read as
    /// TooManyCommandsInQue; test for Success explicitly.
    /// </summary>
    public enum CommandDeniedReason : int {
        TooManyCommandsInQue = 0,
        PanelDisconnected = 1,
        ExistingCommandOfSameType = 2,
        UnknownError = 3,
        Success = 4,
        NoDataInPacket = 5,
        CommandValidationFailed = 6,
    }

    /// <summary>
    /// Bit values combine: Monday | Wednesday | Friday is 2 + 8 + 32 = 42. Sunday is 1 here but 0
    /// in System.DayOfWeek, so convert with 1 &lt;&lt; (int)day rather than a direct cast;
    /// DayOfWeek.Tuesday (2) becomes 4.
    /// </summary>
    [Flags]
    public enum DayOfWeekMultiSelection : int {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
    }

    public enum DeviceType : int {
        CommunicationServer = 0,
        DoorPanel = 1,
        Reader = 2,
        Door = 3,
        System = 4,
    }

    /// <summary>
    /// Some Descriptions differ from member names: Card shows as "Card Only" and
    /// UnlockWithFirstCardIn as "First Credential In". Each member also gets a colour string
    /// through MappedToColor.
    /// </summary>
    public enum DoorTimeZoneMode : int {
        [MappedToColor("#ab0000"), Description("Lockdown")]
        Lockdown = 0,
        [MappedToColor("#ffe400"), Description("Card Only")]
        Card = 1,
        [MappedToColor("#007eff"), Description("Pin Only")]
        Pin = 2,
        [MappedToColor("#43a1b9"), Description("Card or Pin")]
        CardOrPin = 3,
        [MappedToColor("#7600ad"), Description("Card and Pin")]
        CardAndPin = 4,
        [MappedToColor("#0e7b00"), Description("Unlock")]
        Unlock = 5,
        [MappedToColor("#1eff00"), Description("First Credential In")]
        UnlockWithFirstCardIn = 6,
        [MappedToColor("#565656"), Description("Dual Credential")]
        DualCard = 7,
    }

    /// <summary>
    /// All equals Managed | Unmanaged numerically (1 | 2 = 3), although the enum has no [Flags]
    /// attribute.
    /// </summary>
    public enum DoorType : int {
        Unknown = 0,
        Managed = 1,
        Unmanaged = 2,
        All = 3,
    }

    public enum EventAperio : int {
        StateEvent = 0,
        DoorEvent = 1,
        LockEvent = 2,
        VersionEvent = 3,
    }

    public enum EventDebugAperio : int {
        ResetDoorMode = 0,
        SetDoorModeUnlock = 1,
    }

    /// <summary>
    /// The EventDebug enums here are byte-backed, so every code must stay within 0–255.
    /// </summary>
    public enum EventDebugDebug : byte {
        EventDebugDebug = 0,
    }

    public enum EventDebugDoor : byte {
        EventDebugDoorTZStart = 0,
        EventDebugDoorTZModeChanged = 1,
        EventDebugDoorHTZModeChanged = 2,
        EventDebugDoorOTZModeChanged = 3,
    }

    public enum EventDebugElevator : byte {
        EventDebugElevatorFloorTZStart = 0,
        EventDebugElevatorFloorTZModeChanged = 1,
        EventDebugElevatorFloorHTZModeChanged = 2,
        EventDebugElevatorFloorOTZModeChanged = 3,
        EventDebugElevatorFloorFloorUnlockedWithCard = 4,
        EventDebugElevatorFloorFloorNotAllowedWithCard = 5,
    }

    public enum EventDebugFlash : byte {

        EventDebugFlashBufferSetFreeByTimeOut = 0,
    }

    public enum EventDebugPanel : byte {
        EventDebugPanelStart = 0,
        EventDebugPanelEnd = 1,
        EventDebugPanelCover = 2,
        EventDebugPanelServerCommandReceived = 3,
        EventDebugPanelRelayTZModeChanged = 10,
        EventDebugPanelRelayHTZModeChanged = 11,
        EventDebugPanelRelayTZModeChangedByAction = 12,
        EventDebugPanelInputTZModeChanged = 13,
        EventDebugPanelInputHTZModeChanged = 14,
    }

    public enum EventDebugReader : byte {
        EventDebugReaderKeypadNumber = 0,
        EventDebugReaderCorrectPassword = 1,
        EventDebugReaderWrongPassword = 2,
        EventDebugReaderSpecialGrantAccess = 3,
        EventDebugReaderUnknownCardFormat = 4,
    }

    public enum EventDebugUser : byte {
        EventDebugUserIsMaster = 0,
        EventDebugUserHolidayGroupIndex = 1,
        EventDebugUserTimeZoneMode = 2,
        EventDebugUserHolidayTimeZoneMode = 3,
        EventDebugUserExpectingPin = 4,
        EventDebugUserStartWorkingDateViolation = 5,
        EventDebugUserLastWorkingDateViolation = 6,
        EventDebugUserTimeZoneIndex = 7,
    }

    /// <summary>
    /// Codes fall into ranges: debug devices 0–7 and 20, ordinary devices 21–26, elevator-related
    /// 70–75, and special cases 100, 101 and 110.
    /// </summary>
    public enum EventDeviceType : int {

        // Debug
        EventDeviceDebugPanel = 0,
        EventDeviceDebugDoor = 1,
        EventDeviceDebugReader = 2,
        EventDeviceDebugUser = 3,
        EventDeviceDebugFlash = 4,
        EventDeviceDebugAperio = 5,
        EventDeviceDebugElevator = 6,
        EventDeviceDebugIO = 7,
        EventDeviceDebugDebug = 20,

        EventDevicePanel = 21,
        EventDeviceDoor = 22,
        EventDeviceReader = 23,
        EventDeviceAperio = 24,
        EventDeviceInput = 25,
        EventDeviceRelay = 26,

        // Elevator
        EventDeviceFloor = 70,
        EventDeviceDoorReaderOutside = 71,
        EventDeviceDoorReaderInside = 72,
        EventDeviceElevatorReader = 73,
        EventDeviceStandAloneReader = 74,
        EventDeviceInternalCounter = 75,
        EventDeviceSpecial_FloorUnlockedWithCard = 100,
        EventDeviceSpecial_FloorNotAllowedWithCard = 101,
        EventDeviceSpecial_DoorApbNewUserLocation = 110,
    }

    /// <summary>
    /// Door codes are grouped with gaps (0–3, 20–24, 60–68, 71, 80); numbers in the gaps have no
    /// name.
    /// </summary>
    public enum EventDoor : byte {
        EventDoorOpen = 0,
        EventDoorForcedOpen = 1,
        EventDoorHeldOpen = 2,
        EventDoorClosed = 3,
        EventDoorLocked = 20,
        EventDoorUnlocked = 21,
        EventDoorHandicapOpenRelayOn = 22,
        EventDoorHandicapOpenRelayOff = 23,
        EventDoorUnlockedOrOpenRelayChanged = 24,
        EventDoorExitButton = 60,
        EventDoorDoorContact = 61,
        EventDoorAutoDoorOpenToExitButton = 62,
        EventDoorMotion = 63,
        EventDoorAutoDoorOpenToEnterButton = 64,
        EventDoorTzModeOverrideEnabled = 65,
        EventDoorTzModeOverrideDisabled = 66,
        EventDoorTzModeOverrideEnabledWithAutoResume = 67,
        EventDoorTzModeOverrideEnabled2 = 68,
        EventDoorForbidToUnlockInput = 71,
        EventDoorSecurityLevelChanged = 80,
    }

    public enum EventFloor : byte {
        EventFloorFloorButton = 0,
        EventFloorFloorUnlockedWithoutCard = 1,
        EventFloorFloorNotAllowedWithoutCard = 2,
        EventFloorFloorUnlockedWithCard = 3,
        EventFloorFloorNotAllowedWithCard = 4,
        EventFloorFloorsUnlockedWithCard = 5,
        EventFloorTzModeOverrideEnabled = 20,
        EventFloorTzModeOverrideDisabled = 21,
        EventFloorTzModeOverrideEnabledWithAutoResume = 22,
    }

    public enum EventInput : byte {
        EventInputChanged = 0,
    }

    public enum EventInternalCounter : byte {
        EventInternalCounterValueSet = 0,
        EventInternalCounterIncreased = 1,
        EventInternalCounterDecreased = 2,
        EventInternalCounterActionTriggered = 3,
    }

    /// <summary>
    /// Levels rise from Debug 10 to Critical 80. A numeric test such as level &gt;=
    /// EventLevel.Access keeps Access, Error and Critical and drops Debug, Info and System.
    /// </summary>
    public enum EventLevel : int {
        Debug = 10,
        Info = 20,
        System = 40,
        Access = 50,
        Error = 60,
        Critical = 80,
    }

    public enum EventPanel : byte {
        EventPanelStart = 0,
        EventPanelNormalMode = 1,
        EventPanelPowerSavingMode = 2,
        EventPanelFirmwareUpdateMode = 3,
        EventPanelCover = 4,
        EventPanelEmergencyAlarmInputChanged = 5,
        EventPanelAuxInputChanged = 6,
        EventPanelEmergencyAlarmStatusChanged = 7,
        EventPanelExternalAlarmStatusInputChanged = 8,
        EventPanelRelayStatusChanged = 9,
        EventPanelSlaveDeviceOnlineStatusChanged = 10,
        EventPanelSlaveDeviceCover = 11,
        EventPanelSlaveDevicePacketError = 12,
        EventPanelActionStarted = 20,
        EventPanelActionFinished = 21,
    }

    /// <summary>
    /// Codes 0–14 match EventReaderOld number for number, so an old code cast here keeps its
    /// meaning; 15–21 and 30–31 exist only in this enum.
    /// </summary>
    public enum EventReader : byte {
        EventReaderCardInvalid = 0,
        EventReaderCardValid = 1,
        EventReaderWrongTimeZone = 2,
        EventReaderNoPrivilege = 3,
        EventReaderPinIncorrect = 4,
        EventReaderKeypadBlockedTemporally = 5,
        EventReaderCardStartWorkingDateInvalid = 6,
        EventReaderCardLastWorkingDateInvalid = 7,
        EventReaderCardMaster = 8,
        EventReaderCardExpectPin = 9,
        EventReaderCardPinValid = 10,
        EventReaderCardFirstFirstCardInPrivilege = 11,
        EventReaderCardTripleSwipe = 12,
        EventReaderTripleSwipeAction = 13,
        EventReaderCardWrongSecurityLevel = 14,
        EventReaderUserActionTriggered = 15,
        EventReaderUserActionInfo = 16,
        EventReaderUserActionDenied = 17,
        EventReaderApbViolatedNotAllowed = 18,
        EventReaderApbViolatedButAllowed = 19,
        EventReaderDoorBannedFromUnlocking = 20,
        EventReaderCardMasterFirstFirstCardInPrivilege = 21,
        EventReaderLockedCardFormat = 30,
        EventReaderUnknownCardFormat = 31
    }

    public enum EventReaderOld : byte {
        EventReaderCardInvalid = 0,
        EventReaderCardValid = 1,
        EventReaderWrongTimeZone = 2,
        EventReaderNoPrivilege = 3,
        EventReaderPinIncorrect = 4,
        EventReaderKeypadBlockedTemperately = 5,
        EventReaderCardStartWorkingDateInvalid = 6,
        EventReaderCardLastWorkingDateInvalid = 7,
        EventReaderCardMaster = 8,
        EventReaderCardExpectPin = 9,
        EventReaderCardPinValid = 10,
        EventReaderCardFirstFirstCardInPrivilege = 11,
        EventReaderCardTripleSwipe = 12,
        EventReaderTripleSwipeAction = 13,
        EventReaderCardWrongSecurityLevel = 14,
    }

    public enum FirmwareComparissonResult : int {
        TooOld = 0,
        TooNew = 1,
        Matching = 2,
    }

    /// <summary>
    /// Only three modes, numbered 0–2, unlike DoorTimeZoneMode; casting a DoorTimeZoneMode to this
    /// type turns Pin (2) into Unlock.
    /// </summary>
    public enum FloorTimeZoneMode : int {
        [MappedToColor("#ab0000"), Description("Lockdown")]
        Lockdown = 0,
        [MappedToColor("#ffe400"), Description("Card")]
        Card = 1,
        [MappedToColor("#0e7b00"), Description("Unlock")]
        Unlock = 2,
    }

    /// <summary>
    /// Each member is a single bit (1, 2, 4) and they can be OR-ed. Without [Flags], a combination
    /// such as Supervised | Inverted prints as "3" from ToString.
    /// </summary>
    public enum IOInputFlags : byte {
        Supervised = (1 << 0),
        Inverted = (1 << 1),
        DoNotReport = (1 << 2),
    }
}
