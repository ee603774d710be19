/*
 * Byte packet type codes grouped by value range: commands 0x00 to 0x07, status changes 0x0F to
 * 0x1A, responses 0x1F to 0xF1, and one more command at 250. Each member carries one category
 * attribute: PanelCommand, PanelEvent, PanelStatus or PanelResponse. Six members also name the
 * ServerPacketType replies they require. Values between the ranges have no name, so casting a
 * received byte can produce an undefined member.
 */
using System.Linq;
using ProtectorNet.CommServer;

namespace ProtectorNet {
    public enum PanelPacketType : byte {
        /// <summary>
        /// NullPacket is a command with no required response, as are Debug and Encryped2.
        /// </summary>
        [PanelCommand]
        NullPacket                            = 0x00,

        /// <summary>
        /// Prelogin is the only member that names two reply types, an Ack and a Nack.
        /// </summary>
        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.Prelogin_Ack, ServerPacketType.Prelogin_Nack)]
        Prelogin                              = 0x01,

        /// <summary>
        /// Login, Logout, TimeDate and IsServerThere each name a single Ack reply.
        /// </summary>
        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.Login_Ack)]
        Login                                 = 0x02,

        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.Logout_Ack)]
        Logout                                = 0x03,

        /// <summary>
        /// Event is the only member marked PanelEvent, and its reply is Event_Ack.
        /// </summary>
        [PanelEvent]
        [RequiresResponseOfType(ServerPacketType.Event_Ack)]
        Event                                 = 0x04,

        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.TimeDate_Ack)]
        TimeDate                              = 0x05,

        /// <summary>
        /// Debug is a command without a RequiresResponseOfType attribute.
        /// </summary>
        [PanelCommand]
        Debug                                 = 0x06,

        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.IsServerThere_Ack)]
        IsServerThere                         = 0x07,
        

        /// <summary>
        /// Status change types start at 0x0F after a gap from 0x08 to 0x0E. Several have a second
        /// version, such as ChangedDoorInput2 at 0x14 beside ChangedDoorInput at 0x0F.
        /// </summary>
        [PanelStatus]
        ChangedDoorInput                      = 0x0F, // OLD

        [PanelStatus]
        ChangedRelay                          = 0x10,

        [PanelStatus]
        ChangedRelayOtherInfo                 = 0x11,

        /// <summary>
        /// ChangedDoorStatus (0x12) and ChangedDoorStatus2 (0x18) are distinct values and must be
        /// matched separately.
        /// </summary>
        [PanelStatus]
        ChangedDoorStatus                     = 0x12, // OLD

        [PanelStatus]
        ChangedDoorOverride                   = 0x13, // OLD
        
        [PanelStatus]
        ChangedDoorInput2                     = 0x14,

        [PanelStatus]
        ChangedDoorRelay                      = 0x15,

        [PanelStatus]
        ChangedIOBoardInput                   = 0x16,

        [PanelStatus]
        ChangedIOBoardRelay                   = 0x17,

        [PanelStatus]
        ChangedDoorStatus2                    = 0x18,

        [PanelStatus]
        ChangedFloorTzModeStatus              = 0x19,

        /// <summary>
        /// ChangedApbInfo at 0x1A ends the status range, and 0x1B to 0x1E have no name.
        /// </summary>
        [PanelStatus]
        ChangedApbInfo                        = 0x1A, // Currently Unused from Protector
        

        // Generic TCP responses

        [PanelResponse] 
        IsPanelThere_Ack                      = 0x1F,

        /// <summary>
        /// Responses begin at 0x1F. IsPanelThere has two Ack forms: plain at 0x1F and with info at
        /// 0x20.
        /// </summary>
        [PanelResponse]
        IsPanelThere_Ack_WithInfo             = 0x20,

        [PanelResponse]
        Go_Fire_Alarm_Mode_Ack                = 0x21,

        [PanelResponse]
        Stop_Fire_Alarm_Mode_Ack              = 0x22,

        /// <summary>
        /// Open_Door_Ack at 0x23 closes the generic responses, and 0x24 to 0x27 are unnamed.
        /// </summary>
        [PanelResponse]
        Open_Door_Ack                         = 0x23,

        

        // Panel info requests

        [PanelResponse]
        WhatsYourTime_Ack                     = 0x28,

        [PanelResponse]
        WhatsYourID_Ack                       = 0x29,

        [PanelResponse]
        WhatsYourTableVersions_Ack            = 0x2A,

        [PanelResponse]
        WhatsYourBootloaderVersion_Ack        = 0x2B,

        [PanelResponse]
        WhatsYourDoorSecurityLevels_Ack       = 0x2C,

        

        // Info Sets

        [PanelResponse]
        HeresYourNewTime_Ack                  = 0x3C,
        
        /// <summary>
        /// Time, ID and table versions follow a 0x14 offset between request and set Acks; for
        /// example, WhatsYourTime_Ack 0x28 pairs with HeresYourNewTime_Ack 0x3C. Door security
        /// levels break this pattern, with 0x2C against 0x3F.
        /// </summary>
        [PanelResponse]
        HeresYourNewID_Ack                    = 0x3D,
        
        [PanelResponse]
        HeresYourNewTableVersions_Ack         = 0x3E,

        [PanelResponse]
        HeresYourNewDoorSecurityLevels_Ack    = 0x3F,

        [PanelResponse]
        HeresYourNewInternalCounterValue_Ack  = 0x40,

        

        // Table updates
        [PanelResponse]
        UpdateFlashUserTable_Ack              = 0x50,

        /// <summary>
        /// Table update replies come in pairs from 0x50 to 0x81. Each Ack is even and its Nack is
        /// the next odd value, as in UpdateFlashDoorCfgTable at 0x5A and 0x5B.
        /// </summary>
        [PanelResponse]
        UpdateFlashUserTable_Nack             = 0x51,

        [PanelResponse]
        UpdateFlashUserNameTable_Ack          = 0x52, // Unused from mobile to panel

        [PanelResponse]
        UpdateFlashUserNameTable_Nack         = 0x53, // Unused from mobile to panel

        [PanelResponse]
        UpdateFlashUserTzTable_Ack            = 0x54,

        [PanelResponse]
        UpdateFlashUserTzTable_Nack           = 0x55,

        [PanelResponse]
        UpdateFlashUserHgTable_Ack            = 0x56,

        [PanelResponse]
        UpdateFlashUserHgTable_Nack           = 0x57,

        [PanelResponse]
        UpdateFlashUserHtzTable_Ack           = 0x58,

        [PanelResponse]
        UpdateFlashUserHtzTable_Nack          = 0x59,

        [PanelResponse]
        UpdateFlashDoorCfgTable_Ack           = 0x5A,

        [PanelResponse]
        UpdateFlashDoorCfgTable_Nack          = 0x5B,

        [PanelResponse]
        UpdateFlashDoorTzTable_Ack            = 0x5C,

        [PanelResponse]
        UpdateFlashDoorTzTable_Nack           = 0x5D,

        [PanelResponse]
        UpdateFlashDoorHgTable_Ack            = 0x5E,

        [PanelResponse]
        UpdateFlashDoorHgTable_Nack           = 0x5F,

        [PanelResponse]
        UpdateFlashDoorHtzTable_Ack           = 0x60,

        [PanelResponse]
        UpdateFlashDoorHtzTable_Nack          = 0x61,

        [PanelResponse]
        UpdateFlashDoorOtzTable_Ack           = 0x62,

        [PanelResponse]
        UpdateFlashDoorOtzTable_Nack          = 0x63,

        [PanelResponse]
        UpdateFlashReaderCfgTable_Ack         = 0x64,

        [PanelResponse]
        UpdateFlashReaderCfgTable_Nack        = 0x65,

        [PanelResponse]
        UpdateFlashIOCfgTable_Ack             = 0x66,

        [PanelResponse]
        UpdateFlashIOCfgTable_Nack            = 0x67,

        [PanelResponse]
        UpdateFlashPanelCfgTable_Ack          = 0x68,

        [PanelResponse]
        UpdateFlashPanelCfgTable_Nack         = 0x69,

        [PanelResponse]
        UpdateFlashDeviceCfgBundleTable_Ack   = 0x6A,

        [PanelResponse]
        UpdateFlashDeviceCfgBundleTable_Nack  = 0x6B,

        [PanelResponse]
        UpdateFlashFloorTzTable_Ack           = 0x6C,

        [PanelResponse]
        UpdateFlashFloorTzTable_Nack          = 0x6D,

        [PanelResponse]
        UpdateFlashDeviceHgTable_Ack          = 0x6E,

        [PanelResponse]
        UpdateFlashDeviceHgTable_Nack         = 0x6F,

        [PanelResponse]
        UpdateFlashFloorHtzTable_Ack          = 0x70,

        [PanelResponse]
        UpdateFlashFloorHtzTable_Nack         = 0x71,

        [PanelResponse]
        UpdateFlashElevatorOtzTable_Ack       = 0x72,

        [PanelResponse]
        UpdateFlashElevatorOtzTable_Nack      = 0x73,

        [PanelResponse]
        UpdateFlashInputTzTable_Ack           = 0x74,

        [PanelResponse]
        UpdateFlashInputTzTable_Nack          = 0x75,

        [PanelResponse]
        UpdateFlashInputHtzTable_Ack          = 0x76,

        [PanelResponse]
        UpdateFlashInputHtzTable_Nack         = 0x77,

        [PanelResponse]
        UpdateFlashOutputTzTable_Ack          = 0x78,

        [PanelResponse]
        UpdateFlashOutputTzTable_Nack         = 0x79,

        [PanelResponse]
        UpdateFlashOutputHtzTable_Ack         = 0x7A,

        [PanelResponse]
        UpdateFlashOutputHtzTable_Nack        = 0x7B,

        [PanelResponse]
        UpdateFlashActionCfgBundleTable_Ack   = 0x7C,

        [PanelResponse]
        UpdateFlashActionCfgBundleTable_Nack  = 0x7D,

        [PanelResponse]
        UpdateFlashNotUsed126Table_Ack        = 0x7E,

        [PanelResponse]
        UpdateFlashNotUsed126Table_Nack       = 0x7F,

        [PanelResponse]
        UpdateFlashNotUsed127Table_Ack        = 0x80, // Unused

        [PanelResponse]
        UpdateFlashNotUsed127Table_Nack       = 0x81, // Unused

        /// <summary>
        /// The pairing ends here. Firmware has only an Ack at 0x82, and the bootloader pair shifts
        /// to 0x83 and 0x84, with the Ack odd and the Nack even.
        /// </summary>
        [PanelResponse]
        UpdateFirmware_Ack                    = 0x82, 

        [PanelResponse]
        UpdateBootLoader_Ack                  = 0x83,

        [PanelResponse]
        UpdateBootLoader_Nack                 = 0x84,

        

        // Data request

        [PanelResponse]
        SendMeUserTableInfo_Ack               = 0x8C,

        /// <summary>
        /// Data request Acks occupy 0x8C to 0x93, and flash contents is the only one that also has
        /// a Nack.
        /// </summary>
        [PanelResponse]
        SendMeUserTable_Ack                   = 0x8D,

            // Debug purpose, for engineers only        
        [PanelResponse]
        SendMeFlashContents_Ack               = 0x8E, 

        [PanelResponse]
        SendMeFlashContents_Nack              = 0x8F, 

        // Get Panel Status
        [PanelResponse]
        SendMeRelayStatus_Ack                 = 0x90,

        /// <summary>
        /// Status query Acks for relays, door modes, display and table validation run consecutively
        /// from 0x90 to 0x93.
        /// </summary>
        [PanelResponse]
        SendMeDoorTzModeOverrideStatus_Ack    = 0x91,

        [PanelResponse]
        SendMeDisplayStatus_Ack               = 0x92,
        
        [PanelResponse]
        SendMeTableValidation_Ack             = 0x93,

        

        // Flash changes
        [PanelResponse]
        ForcedFlashBankErase_Ack              = 0xB4,

        /// <summary>
        /// Flash erase Acks run from 0xB4 to 0xB6 and have no Nack forms.
        /// </summary>
        [PanelResponse]
        ForcedFlashChipErase_Ack              = 0xB5,

        [PanelResponse]
        ForcedFlash2EventErase_Ack            = 0xB6,

        

        // APB
        [PanelResponse]
        ApbCommand_Ack                        = 0xBE,

        /// <summary>
        /// ApbCommand has both forms, 0xBE and 0xBF, in Ack-then-Nack order.
        /// </summary>
        [PanelResponse]
        ApbCommand_Nack                       = 0xBF,

        

        // Individual and clean command (don't need to download new settings)
        [PanelResponse]
        RelayCommand_Ack                      = 0xC0,

        /// <summary>
        /// RelayCommand has only an Ack at 0xC0, while UserControlCommand has an Ack at 0xC1 and a
        /// Nack at 0xC2.
        /// </summary>
        [PanelResponse]
        UserControlCommand_Ack                = 0xC1,

        [PanelResponse]
        UserControlCommand_Nack               = 0xC2,
        
        

        // Omnia overrides
        [PanelResponse]
        OverrideRelay_Ack                     = 0xC8,

        /// <summary>
        /// From 0xC8 to 0xCD, override replies pair Ack then Nack for relay, door mode and LCD.
        /// From 0xCE to 0xD6 only Acks exist.
        /// </summary>
        [PanelResponse]
        OverrideRelay_Nack                    = 0xC9,

        [PanelResponse]
        OverrideDoorTzMode_Ack                = 0xCA,

        [PanelResponse]
        OverrideDoorTzMode_Nack               = 0xCB,
        
        [PanelResponse]
        OverrideLcd_Ack                       = 0xCC,

        [PanelResponse]
        OverrideLcd_Nack                      = 0xCD,

        [PanelResponse]
        OverrideOneRelay_Ack                  = 0xCE,

        [PanelResponse]
        OverrideOneDoorTzMode_Ack             = 0xCF,

        /// <summary>
        /// OverrideRelay2_Ack (0xD0) and OverrideRelay_Ack (0xC8) are separate values, as are the
        /// door mode Acks at 0xD1 and 0xCA.
        /// </summary>
        [PanelResponse]
        OverrideRelay2_Ack                    = 0xD0, // OLD

        [PanelResponse]
        OverrideDoorTzMode2_Ack               = 0xD1, // OLD

        [PanelResponse]
        GeneralCommand_Ack                    = 0xD2,

        [PanelResponse]
        OverridReserved2_Ack                  = 0xD3,

        [PanelResponse]
        OverrideFloorTzMode_Ack               = 0xD4,

        [PanelResponse]
        OverrideReserved3_Ack                 = 0xD5,

        /// <summary>
        /// OverrideInputTzMode2_Ack at 0xD6 has no first version in this enum.
        /// </summary>
        [PanelResponse]
        OverrideInputTzMode2_Ack              = 0xD6,

    
        // Event report mode
        [PanelResponse]
        ChangeEventReportMode_Ack             = 0xDC,

        
        // Aperio
        [PanelResponse]
        AperioCommand_Ack                     = 0xDD,

        

        // Generic TCP responses
        [PanelResponse]
        Command1_Ack                          = 0xDE,

        /// <summary>
        /// Command1 and Command2 follow the same pairing: Acks at 0xDE and 0xE0, each with its Nack
        /// one above.
        /// </summary>
        [PanelResponse]
        Command1_Nack                         = 0xDF,

        [PanelResponse]
        Command2_Ack                          = 0xE0,

        [PanelResponse]
        Command2_Nack                         = 0xE1,
        
        
        /// <summary>
        /// BusyNow_Ack at 0xF0 and Error2_Ack at 0xF1 are the highest response values.
        /// </summary>
        [PanelResponse]
        BusyNow_Ack                           = 0xF0,

        // Unused   
        [PanelResponse]
        Error2_Ack                            = 0xF1,
        
        /// <summary>
        /// Encryped2 is written in decimal. 250 is 0xFA, above every response value and still
        /// within the byte range, and it is marked as a command rather than a response.
        /// </summary>
        [PanelCommand]
        Encryped2                             = 250,
    }
}
