using System.Linq;


namespace ProtectorNet.CommServer
{
    // Head of packets between server and embedded systems.
    // DO NOT use zero because of safety reasons.
    //
    public enum ServerPacketType : byte
    {
        /// <summary>
        /// Each value is the first byte of a server packet, shared with panel firmware, so numbers
        /// must never change. Values fall into ranges: 1-10 acks, 30-34 server requests, 40-63
        /// queries and sets, 80-104 table updates, 130-131 firmware, 140-182 flash requests and
        /// erases, 190-222 commands, and 250 for encrypted.
        /// </summary>
        Null_Ack                              = 0,

        //-------------------------------------------------------------------
        // ACK(Answer) type to Client(CommServer) requests.
        //-------------------------------------------------------------------

        Prelogin_Ack                          = 1,    // ACK for Prelogin_Req
        /// <summary>
        /// Negative reply to a prelogin request.
        /// </summary>
        Prelogin_Nack                         = 2,

        Login_Ack                             = 3,
        /// <summary>
        /// Variant of the login ack that also carries the time, for network-type panels.
        /// </summary>
        Login_Ack_With_Time                   = 4,    // ACK for Login_Req which is issued by network type embedded

        Logout_Ack                            = 5,    // ACK for Logout_Req

        Event_Ack                             = 6,    // ACK for Alarm_Event which is issued by serial type embedded

        TimeDate_Ack                          = 7,    // ACK for TimeDate_Req issued from serial type embedded

        Error_Ack                             = 8,     
        /// <summary>
        /// Error reply used before login completes.
        /// </summary>
        Prelogin_Error_Ack                    = 9,

        IsServerThere_Ack                     = 10,   // ACK for IsServerThere_Req

        //-------------------------------------------------------------------
        // Request type to Client(CommServer) or serial type emdedded.
        //-------------------------------------------------------------------

        ForcedLogout                          = 30,   // Force logout issued from CommServer
        /// <summary>
        /// Serial-type panels only.
        /// </summary>
        IsPanelThere                          = 31,   // for serial type embedded only

        Go_Fire_Alarm_Mode                    = 32,   // by which reason
        Stop_Fire_Alarm_Mode                  = 33,

        Open_Door                             = 34,

        //-------------------------------------------------------------------
        // Requeset type to embedded.
        //-------------------------------------------------------------------
        WhatsYourTime                         = 40,
        /// <summary>
        /// Query packets (40s) pair with the set packets (60s) by the same offset: 41 asks for the
        /// ID and 61 sets it.
        /// </summary>
        WhatsYourID                           = 41,
        WhatsYourTableVersions                = 42,
        WhatsYourBootloaderVersion            = 43,
        WhatsYourDoorSecurityLevels           = 44,

        /// <summary>
        /// Offset by 20 from the matching WhatsYour query.
        /// </summary>
        HeresYourNewTime                      = 60,
        HeresYourNewID                        = 61,
        HeresYourNewTableVersions             = 62,
        HeresYourNewDoorSecurityLevels        = 63,


        //-------------------------------------------------------------------
        // Header type to embedded.
        //-------------------------------------------------------------------
        UpdateFlashUserTable                  = 80, //60107   ; v.fr eng v4.8+
        /// <summary>
        /// Table update codes run in sequence from 80; the trailing numbers on each line are
        /// identifiers kept for reference.
        /// </summary>
        UpdateFlashUserNameTable              = 81, //60108  
        UpdateFlashUserTzTable                = 82, //60109   ; v.fr
        UpdateFlashUserHgTable                = 83, //60111   ; v.fr
        UpdateFlashUserHtzTable               = 84, //60112   ; v.fr
        UpdateFlashDoorCfgTable               = 85, //60113   ; v.fr eng v4.8+
        UpdateFlashDoorTzTable                = 86, //60114   ; v.fr
        UpdateFlashDoorHgTable                = 87, //60115   ; v.fr
        UpdateFlashDoorHtzTable               = 88, //60116   ; v.fr
        UpdateFlashDoorOtzTable               = 89, //60117   ; v.fr
        UpdateFlashReaderCfgTable             = 90, //60118   ; v.fr eng v4.8+ (v.fr: A-8000,B-8100,C-8200,D-8300; eng: A-8000,B-8100)
        UpdateFlashIOCfgTable                 = 91, //60120   ; v.fr eng v4.8+
        UpdateFlashPanelCfgTable              = 92, //60119   ; v.fr eng v4.8+ (v.fr: A~H-6000,I~L-6500,M~P-7000; eng: A~B-6000,A~B-6500,A~D-7000)
        /// <summary>
        /// Bundle tables group device configuration into one packet.
        /// </summary>
        UpdateFlashDeviceCfgBundleTable       = 93, //v4.8+
        UpdateFlashFloorTzTable               = 94,
        UpdateFlashDeviceHgTable              = 95,
        UpdateFlashFloorHtzTable              = 96,
        UpdateFlashElevatorOtzTable           = 97,
        UpdateFlashInputTzTable               = 98,
        UpdateFlashInputHtzTable              = 99,
        UpdateFlashOutputTzTable              = 100,
        UpdateFlashOutputHtzTable             = 101,
        UpdateFlashActionCfgBundleTable       = 102,
        /// <summary>
        /// Reserved codes keep the numbering contiguous; do not reuse them for other packets.
        /// </summary>
        UpdateFlashNotUsed126Table        = 103,
        UpdateFlashNotUsed127Table        = 104,

        //-------------------------------------------------------------------
        // For firmware or bootloader update
        //-------------------------------------------------------------------

        UpdateFirmware                        = 130,  // Kernel
        /// <summary>
        /// Bootloader update travels separately from the kernel firmware.
        /// </summary>
        UpdateBootLoader                      = 131,  // Bootlooader in kernel

        //-------------------------------------------------------------------
        // Add'l packets between flash  door and PC from 140 ~
        // Requests sent to door from CommServer
        //-------------------------------------------------------------------
        SendMeUserTableInfo                   = 140,
        SendMeUserTable                       = 141,
        /// <summary>
        /// Requests in the 140s read data back from a flash-type panel.
        /// </summary>
        SendMeFlashContents                   = 142,
        SendMeRelayStatus2                    = 143,
        SendMeDoorTzModeOverrideStatus2       = 144,
        SendMeDisplayStatus                   = 145,
        /// <summary>
        /// Starts a continuous change stream, which StopSendingMeAllChanges ends.
        /// </summary>
        SendMeAllChanges                      = 146,
        StopSendingMeAllChanges               = 147,
        SendMeTableValidation                 = 148,

        /// <summary>
        /// The erase commands wipe panel storage.
        /// </summary>
        ForcedFlashBankErase                  = 180,
        ForcedFlashChipErase                  = 181,
        ForcedFlash2EventErase                = 182,

        //-------------------------------------------------------------------
        // For left-side panel
        //-------------------------------------------------------------------

        ApbCommand                            = 190,  // APB command from CommServer

        //-------------------------------------------------------------------
        // Command from Network type embedded
        //-------------------------------------------------------------------
 
        RelayCommand                          = 191,  // Apb relay output port control
        /// <summary>
        /// Drives user-defined IO ports.
        /// </summary>
        UserControlCommand                    = 192,  // User defined IO port control


        //-------------------------------------------------------------------
        // General command
        //-------------------------------------------------------------------

        OverrideRelay                         = 200,
        /// <summary>
        /// Override packets each have an older and a "2" variant; both codes stay reserved so that
        /// either format can be decoded.
        /// </summary>
        OverrideDoorTzMode                    = 201,
        OverrideLcd                           = 202,
        OverrideOneRelay                      = 203,
        OverrideOneDoorTzMode                 = 204,
        OverrideRelay2                        = 205,
        OverrideDoorTzMode2                   = 206,
        GeneralCommand                        = 207,
        OverrideReserved2                     = 208,
        OverrideFloorTzMode                   = 209,
        OverrideReserved3                     = 210,
        OverrideInputTzMode2                  = 211, 

        /// <summary>
        /// Changes how the panel reports events.
        /// </summary>
        ChangeEventReportMode                 = 220,


        /// <summary>
        /// Separate code for Aperio traffic.
        /// </summary>
        AperioCommand                         = 221,

        /// <summary>
        /// Second generic command channel beside GeneralCommand.
        /// </summary>
        Command2                              = 222,

        //-------------------------------------------------------------------
        // Encrypted packet
        //-------------------------------------------------------------------

        Encrypted                            = 250
    }
}
