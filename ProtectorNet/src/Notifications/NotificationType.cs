/*
 * Lists every notification the system can raise as one enum. Each member carries a display label
 * through System.ComponentModel's Description attribute and a category name, and some also carry
 * marker attributes such as ReaderNotification, DoorNotification or UserNotification. Members sit
 * in numeric blocks that start at an explicit value (0, 15, 40, 60, 75, 100, 200, 300, 400, 500,
 * 900, 1000, 1100, 1200, 2000) and count up by one from there. The block a member sits in does not
 * fix its category, which comes only from its attribute. So grouping by number range and grouping
 * by category attribute can disagree.
 */
using System;
using System.ComponentModel;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Values are the default int. A member without an explicit value takes the previous member's
    /// value plus one, so adding, removing or reordering members inside a block renumbers every
    /// later member of that block.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// The Aperio State block uses 0 through 8; values 9 through 14 are left unassigned before
        /// the door block at 15.
        /// </summary>
        [Description("Aperio Device Restarted")]
        [NotificationCategory("Aperio State")]
        AperioStateRestared = 0,
        [Description("Aperio Device Battery Flat")]
        [NotificationCategory("Aperio State")]
        AperioStateBatteryFlat = 1,
        [Description("Aperio Device Battery Low")]
        [NotificationCategory("Aperio State")]
        AperioStateBatteryLow = 2,
        [Description("Aperio Device Battery OK")]
        [NotificationCategory("Aperio State")]
        AperioStateBatteryOk = 3,
        [Description("Aperio Device Offline")]
        [NotificationCategory("Aperio State")]
        AperioStateDeviceOffline = 4,
        [Description("Aperio Device Online")]
        [NotificationCategory("Aperio State")]
        AperioStateDeviceOnline = 5,
        [Description("Aperio Device Radio Disturbance Detected")]
        [NotificationCategory("Aperio State")]
        AperioStateRadioDisturbanceDetected = 6,
        [Description("Aperio Device Radio Disturbance Cleared")]
        [NotificationCategory("Aperio State")]
        AperioStateRadioDisturbanceCleared = 7,
        [Description("Aperio Device Watch Dog Reset")]
        [NotificationCategory("Aperio State")]
        AperioStateWatchDogReset = 8,

        /// <summary>
        /// The Aperio Door block runs from 15 to 24. The tamper and activator members have labels
        /// reading "Aperio Device" yet sit under the "Aperio Door" category.
        /// </summary>
        [Description("Aperio Door Offline")]
        [NotificationCategory("Aperio Door")]
        AperioDoorOffline = 15,
        [Description("Aperio Door Online")]
        [NotificationCategory("Aperio Door")]
        AperioDoorOnline = 16,
        [Description("Aperio Door Handle Not Used")]
        [NotificationCategory("Aperio Door")]
        AperioDoorHandleNotUsed = 17,
        [Description("Aperio Door Handle Used")]
        [NotificationCategory("Aperio Door")]
        AperioDoorHandleUsed = 18,
        [Description("Aperio Device Tamper Unknown")]
        [NotificationCategory("Aperio Door")]
        AperioDoorTamperUnknown = 19,
        [Description("Aperio Device Not Tampered")]
        [NotificationCategory("Aperio Door")]
        AperioDoorTamperNot = 20,
        [Description("Aperio Device Tampered")]
        [NotificationCategory("Aperio Door")]
        AperioDoorTampered = 21,
        [Description("Aperio Device Activator Unknown")]
        [NotificationCategory("Aperio Door")]
        AperioDoorActivatorUnknown = 22,
        [Description("Aperio Device Activator Not Active")]
        [NotificationCategory("Aperio Door")]
        AperioDoorActivatorNotActive = 23,
        [Description("Aperio Device Activator Active")]
        [NotificationCategory("Aperio Door")]
        AperiodoorActivatorActive = 24,

        /// <summary>
        /// The Aperio Lock block runs from 40 to 44, with Unknown at 40 and Jammed at 44.
        /// </summary>
        [Description("Aperio Lock Unknown State")]
        [NotificationCategory("Aperio Lock")]
        AperioLockUnknown = 40,
        [Description("Aperio Lock Unlocked")]
        [NotificationCategory("Aperio Lock")]
        AperioLockUnlocked = 41,
        [Description("Aperio Lock Locked")]
        [NotificationCategory("Aperio Lock")]
        AperioLockLocked = 42,
        [Description("Aperio Lock Secured")]
        [NotificationCategory("Aperio Lock")]
        AperioLockSecured = 43,
        [Description("Aperio Lock Jammed")]
        [NotificationCategory("Aperio Lock")]
        AperioLockJammed = 44,

        /// <summary>
        /// The Aperio Debug pair takes 60 and 61.
        /// </summary>
        [Description("Aperio Device Reset Door Mode")]
        [NotificationCategory("Aperio Debug")]
        AperioDebugResetDoorMode = 60,
        [Description("Aperio Door Mode Unlock")]
        [NotificationCategory("Aperio Debug")]
        AperioDebugSetDoorModeUnlock = 61,

        /// <summary>
        /// This is the single Aperio Info member, at 75, alone in its category.
        /// </summary>
        [Description("Aperio Device Version Report")]
        [NotificationCategory("Aperio Info")]
        AperioVersionNumber = 75,

        /// <summary>
        /// Start of the panel block: this explicit 100 seeds every implicit value that follows, up
        /// to PanelConnectedAndLoggedIn, which lands on 130.
        /// </summary>
        [Description("Panel Received Unknown Command")]
        [NotificationCategory("Panel Error")]
        UnknownPanelEvent = 100,

        /// <summary>
        /// Implicitly 101; the members below follow as 102 (EventPanelStart), 103, 104 and 105
        /// (EventPanelNormalMode).
        /// </summary>
        [Description("Panel Power Saving Mode")]
        [NotificationCategory("Panel Event")]
        EventPanelPowerSavingMode,
        /// <summary>
        /// Shares the label "Panel Started" with EventDebugPanelStart (106); only the category
        /// ("Panel Event" versus "Panel Debug Event") and the number tell them apart.
        /// </summary>
        [Description("Panel Started")]
        [NotificationCategory("Panel Event")]
        EventPanelStart,
        [Description("Firmware Update Mode")]
        [NotificationCategory("Panel Event")]
        EventPanelFirmwareUpdateMode,
        [Description("Cover Opened")]
        [NotificationCategory("Panel Event")]
        EventPanelCover,
        [Description("Normal Mode")]
        [NotificationCategory("Panel Event")]
        EventPanelNormalMode,
        /// <summary>
        /// Value 106; the three "Panel Debug Event" members here take 106, 107 and 108.
        /// </summary>
        [Description("Panel Started")]
        [NotificationCategory("Panel Debug Event")]
        EventDebugPanelStart,
        [Description("Panel Ended")]
        [NotificationCategory("Panel Debug Event")]
        EventDebugPanelEnd,
        [Description("Panel Cover Opened")]
        [NotificationCategory("Panel Debug Event")]
        EventDebugPanelCover,
        /// <summary>
        /// Value 109, the first "Panel Error" after UnknownPanelEvent. Error and event members are
        /// interleaved in this block, so the number alone does not say which category a panel
        /// member has.
        /// </summary>
        [Description("Failed to Update Time")]
        [NotificationCategory("Panel Error")]
        PanelFailedToUpdateTime,
        [Description("Panel Disconnected")]
        [NotificationCategory("Panel Event")]
        PanelDisconnected,
        [Description("Invalid Connection Attempt")]
        [NotificationCategory("Panel Error")]
        PanelInvalidConnectionAttempt,
        [Description("Login Refused")]
        [NotificationCategory("Panel Error")]
        PanelRefusedLogin,
        [Description("Command Refused")]
        [NotificationCategory("Panel Error")]
        PanelRefusedCommand,
        [Description("Command Failed")]
        [NotificationCategory("Panel Error")]
        PanelCommandFailed,
        [Description("Command Completed")]
        [NotificationCategory("Panel Event")]
        PanelCommandCompleted,
        [Description("Panel: Table Updated")]
        [NotificationCategory("Panel Event")]
        PanelTableUpdated,
        [Description("Panel Error: Update Failed")]
        [NotificationCategory("Panel Error")]
        PanelTableUpdateFailed,
        [Description("Time out of Sync")]
        [NotificationCategory("Panel Error")]
        PanelTimeOutOfSync,
        [Description("Reports Time")]
        [NotificationCategory("Panel Event")]
        PanelReportTime,
        [Description("Flash Buffer Set Free")]
        [NotificationCategory("Panel Debug Event")]
        EventDebugFlashBufferSetFreeByTimeOut,
        /// <summary>
        /// Value 121, and the next member is 122. Both are firmware-version variants of
        /// PanelInvalidConnectionAttempt (111), each with its own value.
        /// </summary>
        [Description("Firmware Too New")]
        [NotificationCategory("Panel Error")]
        PanelInvalidConnectionAttemptFirmwareTooNew,
        [Description("Panel Error: Firmware Too Old")]
        [NotificationCategory("Panel Error")]
        PanelInvalidConnectionAttemptFirmwareTooOld,
        /// <summary>
        /// Value 123; this and the next three (through 126) are panel-block numbers under the
        /// "Input Event" category with the InputNotification marker.
        /// </summary>
        [Description("Emergency Alarm Input Changed")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        EventPanelFireAlarmInputChanged,
        /// <summary>
        /// Value 124; marked DeprecatedNotificationType but kept in place, because dropping it
        /// would move every later member of this block down by one (for example,
        /// PanelConnectedAndLoggedIn from 130 to 129).
        /// </summary>
        [Description("Aux Input Changed [Deprecated]")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        [DeprecatedNotificationType]
        EventPanelAuxInputChanged,
        [Description("Emergency Alarm Status Changed")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        EventPanelFireAlarmStatusChanged,
        [Description("External Alarm Status Changed")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        EventPanelExternalAlarmStatusInputChanged,
        [Description("Panel Processed Server Command")]
        [NotificationCategory("Panel Debug Event")]
        EventDebugPanelServerCommandProcessed,
        /// <summary>
        /// Value 128; the only member from 100 to 130 marked OutputNotification.
        /// </summary>
        [Description("Output Status Changed")]
        [NotificationCategory("Output Event")]
        [OutputNotification]
        EventPanelRelayStatusChanged,
        [Description("Panel Time Updated")]
        [NotificationCategory("Panel Event")]
        PanelTimeUpdated,
        /// <summary>
        /// Value 130, the last of the panel block; the next block restarts at 200.
        /// </summary>
        [Description("Panel Logged In")]
        [NotificationCategory("Panel Event")]
        PanelConnectedAndLoggedIn,

        /// <summary>
        /// The reader block starts at 200 and runs implicitly to 213
        /// (EventDebugPanelInputHTZModeChanged).
        /// </summary>
        [Description("Keypad Blocked Temporarily")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderKeypadBlockedTemperately = 200,
        [Description("Triple Swipe Activated")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderTripleSwipeActivated,
        /// <summary>
        /// Value 202; it carries both ReaderNotification and UserNotification and is the only
        /// member from 200 to 213 with the second marker.
        /// </summary>
        [Description("First Credential In Activated")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderFirstCardInActivated,
        [Description("Triple Swipe Action Activated")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderTripleSwipeActionActivated,
        /// <summary>
        /// Values 204 to 206 are the reader debug members, under the "Reader Debug Event" category.
        /// </summary>
        [Description("Reader Debug Correct Pin")]
        [NotificationCategory("Reader Debug Event")]
        [ReaderNotification]
        EventDebugReaderCorrectPassword,
        [Description("Reader Debug Keypad Pressed")]
        [NotificationCategory("Reader Debug Event")]
        [ReaderNotification]
        EventDebugReaderKeypadNumber,
        [Description("Reader Debug Incorrect Pin")]
        [NotificationCategory("Reader Debug Event")]
        [ReaderNotification]
        EventDebugReaderWrongPassword,
        [Description("Locked Card Format")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderLockedCardFormat,
        [Description("Unknown Card Format")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderUnknownCardFormat,
        /// <summary>
        /// Value 209. Although numbered in the reader block, this and the next four (through 213)
        /// are "Panel Debug Event" members. They carry OutputNotification (209–211) or
        /// InputNotification (212–213), not ReaderNotification.
        /// </summary>
        [Description("Output Time Zone Mode Changed")]
        [NotificationCategory("Panel Debug Event")]
        [OutputNotification]
        EventDebugPanelRelayTZModeChanged,
        [Description("Output Holiday Time Zone Mode Changed")]
        [NotificationCategory("Panel Debug Event")]
        [OutputNotification]
        EventDebugPanelRelayHTZModeChanged,
        [Description("Output Time Zone Mode Changed by action")]
        [NotificationCategory("Panel Debug Event")]
        [OutputNotification]
        EventDebugPanelRelayTZModeChangedByAction,
        [Description("Input Time Zone Mode Changed")]
        [NotificationCategory("Panel Debug Event")]
        [InputNotification]
        EventDebugPanelInputTZModeChanged,
        [Description("Input Holiday Time Zone Mode Changed")]
        [NotificationCategory("Panel Debug Event")]
        [InputNotification]
        EventDebugPanelInputHTZModeChanged,

        /// <summary>
        /// The door block runs from 300 to 321 (EventDoorForbidUnlockedInput). Every member carries
        /// DoorNotification, and 300 and 303 also carry OutputNotification.
        /// </summary>
        [Description("Auto Opener Output On")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        [OutputNotification]
        EventDoorHandicapOpenRelayOn = 300,
        /// <summary>
        /// Value 301; it pairs with EventDoorLocked at 304, which sits after the handicap-off
        /// member at 303.
        /// </summary>
        [Description("Door Unlocked")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorUnlocked,
        [Description("Door Closed")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorClosed,
        [Description("Handicap Output Off")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        [OutputNotification]
        EventDoorHandicapOpenRelayOff,
        [Description("Door Locked")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorLocked,
        [Description("Door Held Open")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorHeldOpen,
        [Description("Door Open")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorOpen,
        [Description("Door Forced Open")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorForcedOpen,
        [Description("Door Exit Button Activated")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorExitButton,
        [Description("Door Motion Activated")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorMotion,
        /// <summary>
        /// Value 310. With 311 (EventDoorTzModeOverrideEnabled) and 319
        /// (EventDoorTzModeOverrideEnabledWithAutoResume), this forms the door override trio; they
        /// are not adjacent because debug members 315 to 318 fall between them.
        /// </summary>
        [Description("Override Disabled")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorTzModeOverrideDisabled,
        [Description("Override Enabled - No Resume")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorTzModeOverrideEnabled,
        [Description("Door Contact Activated")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorDoorContact,
        [Description("Door Security Level Changed")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorSecurityLevelChanged,
        [Description("Door Auto Opener To Exit Button Activated")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorAutoOpenToExitButton,
        /// <summary>
        /// Values 315 to 318 are the four "Door Debug Event" members inside the door block.
        /// </summary>
        [Description("Holiday Time Zone Mode Changed")]
        [NotificationCategory("Door Debug Event")]
        [DoorNotification()]
        EventDebugDoorHTZModeChanged,
        [Description("Time Zone Mode Changed")]
        [NotificationCategory("Door Debug Event")]
        [DoorNotification()]
        EventDebugDoorTZModeChanged,
        [Description("One Time Run Time Zone Mode Changed")]
        [NotificationCategory("Door Debug Event")]
        [DoorNotification()]
        EventDebugDoorOTZModeChanged,
        [Description("Time Zone Started")]
        [NotificationCategory("Door Debug Event")]
        [DoorNotification()]
        EventDebugDoorTZStart,
        [Description("Override Enabled - Auto Resume")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorTzModeOverrideEnabledWithAutoResume,
        [Description("Door Auto Opener To Enter Button Activated")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        EventDoorAutoOpenToEnterButton,
        /// <summary>
        /// Value 321; the only door member also marked InputNotification.
        /// </summary>
        [Description("Door Unlock Prevented Due To ManTrap")]
        [NotificationCategory("Door Event")]
        [DoorNotification()]
        [InputNotification]
        EventDoorForbidUnlockedInput,

        /// <summary>
        /// The user debug block runs from 400 to 407; these members carry only the category, with
        /// no marker attribute.
        /// </summary>
        [Description("Holiday Time Zone Mode")]
        [NotificationCategory("User Debug Event")]
        EventDebugUserHolidayTimeZoneMode = 400,
        [Description("Pin Expected")]
        [NotificationCategory("User Debug Event")]
        EventDebugUserExpectingPin,
        [Description("User Holiday Group Changed")]
        [NotificationCategory("User Debug Event")]
        EventDebugUserHolidayGroupIndex,
        [Description("User Time Zone Mode")]
        [NotificationCategory("User Debug Event")]
        EventDebugUserTimeZoneMode,
        [Description("Last Working Date Violation")]
        [NotificationCategory("User Debug Event")]
        EventDebugUserLastWorkingDateViolation,
        [Description("Start Working Date Violation")]
        [NotificationCategory("User Debug Event")]
        EventDebugUserStartWorkingDateViolation,
        [Description("User Debug Event: User is Master")]
        [NotificationCategory("User Debug Event")]
        EventDebugUserIsMaster,
        [Description("User Time Zone Index")]
        [NotificationCategory("User Debug Event")]
        EventDebugUserTimeZoneIndex,

        /// <summary>
        /// Reader access results restart at 500 and run to 514. They use the same "Reader Event"
        /// category and ReaderNotification marker as the 200 block.
        /// </summary>
        [Description("ACCESS DENIED, Wrong Timezone")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderWrongTimeZone = 500,
        [Description("ACCESS DENIED, No Privilege")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderNoPrivilege,
        /// <summary>
        /// Value 502; it has no UserNotification, as is also the case for 506, 509, 511 and 514,
        /// while the other members from 500 to 514 carry it.
        /// </summary>
        [Description("ACCESS DENIED, Card Invalid")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderCardInvalid,
        /// <summary>
        /// Value 503 is card access granted, 507 is pin granted and 508 is master granted. Every
        /// other member from 500 to 514 describes a denial or an anti-passback outcome.
        /// </summary>
        [Description("ACCESS GRANTED - Card")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderCardValid,
        [Description("ACCESS DENIED, Invalid Start Work Date")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderCardStartWorkingDateInvalid,
        [Description("ACCESS DENIED, Invalid Stop Work Date")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderCardLastWorkingDateInvalid,
        [Description("ACCESS DENIED, Pin Expected")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderCardExpectPin,
        [Description("ACCESS GRANTED - Pin")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderCardPinValid,
        [Description("ACCESS GRANTED, Master Privilege")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderCardMaster,
        [Description("ACCESS DENIED, Incorrect Pin")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderPinIncorrect,
        [Description("ACCESS DENIED, Invalid Security Level")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderSecurityLevelInvalid,
        /// <summary>
        /// Value 511; despite its name it is a "Reader Event". It is a different value from
        /// EventReaderUnknownCardFormat at 208, and the two labels differ too.
        /// </summary>
        [Description("ACCESS DENIED, Unknown Card Format")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventDebugReaderUnknownCardFormat,
        /// <summary>
        /// Values 512 and 513 split the anti-passback outcome into refused and let through.
        /// </summary>
        [Description("Anti-passback Violated not Allowed")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderApbViolatedNotAllowed,
        [Description("Anti-passback Violated but Allowed")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        [UserNotification]
        EventReaderApbViolatedButAllowed,
        [Description("ACCESS DENIED, Man Trap Prevented Door Unlock")]
        [NotificationCategory("Reader Event")]
        [ReaderNotification]
        EventReaderDoorBannedFromUnlocking,

        /// <summary>
        /// The elevator block runs from 900 to 911, with every member marked ElevatorNotification.
        /// Values 900–903 are "Elevator Debug Event" and 904–911 are "Elevator Event".
        /// </summary>
        [Description("Elevator Floor TimeZone Started")]
        [NotificationCategory("Elevator Debug Event")]
        [ElevatorNotification]
        EventDebugElevatorFloorTZStart = 900,
        [Description("Elevator Time Zone Mode Changed")]
        [NotificationCategory("Elevator Debug Event")]
        [ElevatorNotification]
        EventDebugElevatorFloorTZModeChanged,
        [Description("Elevator Holiday Time Zone Mode Changed")]
        [NotificationCategory("Elevator Debug Event")]
        [ElevatorNotification]
        EventDebugElevatorFloorHTZModeChanged,
        [Description("Elevator One Time Run Time Zone Mode Changed")]
        [NotificationCategory("Elevator Debug Event")]
        [ElevatorNotification]
        EventDebugElevatorFloorOTZModeChanged ,
        [Description("Floor Button Changed")]
        [NotificationCategory("Elevator Event")]
        [ElevatorNotification]
        EventFloorFloorButton,
        /// <summary>
        /// Values 905 to 908 cover the four combinations of unlocked or refused, with or without a
        /// card.
        /// </summary>
        [Description("ACCESS Granted, Floor unlocked without card")]
        [NotificationCategory("Elevator Event")]
        [ElevatorNotification]
        EventFloorFloorUnlockedWithoutCard,
        [Description("ACCESS DENIED, Floor not allowed without card")]
        [NotificationCategory("Elevator Event")]
        [ElevatorNotification]
        EventFloorFloorNotAllowedWithoutCard,
        [Description("ACCESS Granted, Floor unlocked with card")]
        [NotificationCategory("Elevator Event")]
        [ElevatorNotification]
        EventFloorFloorUnlockedWithCard,
        [Description("ACCESS DENIED, Floor not allowed with card")]
        [NotificationCategory("Elevator Event")]
        [ElevatorNotification]
        EventFloorFloorNotAllowedWithCard,
        /// <summary>
        /// Values 909 to 911 are the floor counterparts of the door override values 311, 310 and
        /// 319.
        /// </summary>
        [Description("Floor override enabled")]
        [NotificationCategory("Elevator Event")]
        [ElevatorNotification]
        EventFloorTzModeOverrideEnabled,
        [Description("Floor override disabled")]
        [NotificationCategory("Elevator Event")]
        [ElevatorNotification]
        EventFloorTzModeOverrideDisabled,
        [Description("Floor override enabled with automatic resume")]
        [NotificationCategory("Elevator Event")]
        [ElevatorNotification]
        EventFloorTzModeOverrideEnabledWithAutoResume,

        /// <summary>
        /// Aux input states take 1000 to 1004, separate from the deprecated single
        /// EventPanelAuxInputChanged at 124.
        /// </summary>
        [Description("Aux Input Activated")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        EventPanelAuxInputActivated = 1000,
        [Description("Aux Input Deactivated")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        EventPanelAuxInputDeactivated,
        [Description("Aux Input Shorted")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        EventPanelAuxInputShorted,
        [Description("Aux Input Disconnected")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        EventPanelAuxInputDisconnected,
        [Description("Aux Input Unknown State")]
        [NotificationCategory("Input Event")]
        [InputNotification]
        EventPanelAuxInputUnknownState,
        /// <summary>
        /// Values 1100 and 1200 each stand alone as single-member blocks.
        /// </summary>
        [Description("Invalid Panel Type")]
        [NotificationCategory("Panel Error")]
        PanelInvalidPanelType = 1100,
        [Description("User Area Changed")]
        [NotificationCategory("User Event")]
        APBUserChangedarea = 1200,

        /// <summary>
        /// The action plan block runs from 2000 to 2003; listing ActionPlanNotification before the
        /// category attribute has no effect on the value.
        /// </summary>
        [Description("Action Plan Started")]
        [ActionPlanNotification]
        [NotificationCategory("Action Plan")]
        ActionPlanStarted = 2000,
        [Description("Action Plan Finished")]
        [ActionPlanNotification]
        [NotificationCategory("Action Plan")]
        ActionPlanFinished,
        [Description("Action Plan Message")]
        [ActionPlanNotification]
        [NotificationCategory("Action Plan")]
        ActionPlanMessage,
        [Description("Action Plan Error")]
        [ActionPlanNotification]
        [NotificationCategory("Action Plan")]
        ActionPlanError
    }
}
