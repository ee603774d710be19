/*
 * Handles each decoded packet from a connected panel: it runs the server side of the prelogin and
 * login handshake, answers keep-alives and time reports, checks table versions, and turns
 * status-change payloads into realtime door, relay, input and floor reports. HandleCommand is the
 * only public entry point. It stamps the session with contact time and panel id, marks responses
 * as received, then switches on the packet type to a private handler and returns what
 * PanelPacketTypeHelpers.RequiresResponse says for that type. Per-panel state lives on the
 * IPanelSession argument: HandlePreLogin fills tenant, MAC, id and format, and HandleLogin relies
 * on that MAC being set first. Most acknowledgment handlers complete without work and exist so
 * their packet types have a case.
 */
using log4net;
using Newtonsoft.Json.Linq;
using ProtectorNet.APB;
using ProtectorNet.ByteTable;
using ProtectorNet.ByteTools;
using ProtectorNet.Common;
using ProtectorNet.Db;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ServiceStack.OrmLite;
using Plex.Extensions;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Keeps no per-panel state of its own beyond the resolved services, so every fact a handler
    /// needs about a panel must come from the session argument or a database lookup. The static
    /// logger at the bottom is named after IPanelDirector rather than this class.
    /// </summary>
    public class PanelDirectorV1 : IPanelDirector
    {
        /// <summary>
        /// Each service is resolved from the IOC container by a field initializer, so every
        /// PanelDirectorV1 instance captures its own references when it is constructed.
        /// ILinkingManager, IStatusManager and a second IPanelDataManager are instead resolved
        /// inside the handlers that use them, at call time.
        /// </summary>
        IPanelStateManager stateManager = IOC.R<IPanelStateManager>();
        /// <summary>
        /// Database access for panels, sites, models, unmanaged doors, APB door support, AES keys
        /// and connection info, always called with the session as its first argument.
        /// </summary>
        IPanelDataManager dataManager = IOC.R<IPanelDataManager>();
        IEventProcessor eventProcessor = IOC.R<IEventProcessor>();
        INotificationManager notificationManager = IOC.R<INotificationManager>();
        IPanelFirmwareUpdateManager panelUpdateManager = IOC.R<IPanelFirmwareUpdateManager>();
        /// <summary>
        /// Receives every door, relay, output, input and floor report built from the Changed*
        /// payloads, plus the connect report at login.
        /// </summary>
        IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>();
        /// <summary>
        /// Supplies the server's current table version info, which HandleWhatsYourTableVersions_Ack
        /// compares with the version the panel reports.
        /// </summary>
        IByteTableManager byteTableManager = IOC.R<IByteTableManager>();
        /// <summary>
        /// Pushes table updates to a panel in the order returned by TableUpdateHelper for its
        /// model.
        /// </summary>
        ITableUpdateManager tableUpdateManager = IOC.R<ITableUpdateManager>();
        IFirmwareUpdateNotifier firmwareUpdateNotifier = IOC.R<IFirmwareUpdateNotifier>();
        /// <summary>
        /// Sends APB positions to a panel, both after login and after the panel acknowledges new
        /// table versions.
        /// </summary>
        IAPBManager apbManager = IOC.R<IAPBManager>();
        IMultiTenantConfigurationManager multiTenantConfigurationManager = IOC.R<IMultiTenantConfigurationManager>();
        /// <summary>
        /// Records prelogins from panels that match no tenant while multi-tenant configuration is
        /// enabled, or that have no panel record in the database.
        /// </summary>
        IUnknownPanelTracker unknownPanelTracker = IOC.R<IUnknownPanelTracker>();

        /// <summary>
        /// Contact time and panel id are updated before any handler runs, so even a packet whose
        /// handler later throws still counts as contact. Handlers are awaited one at a time, and
        /// any exception they throw, such as DecryptionFailedException from HandleLogin, propagates
        /// out of this method. The returned bool depends only on the packet type, never on what the
        /// handler did.
        /// </summary>
        public async Task<bool> HandleCommand(IPanelSession session, IPanelHeader header)
        {
            // every message from the panel will contain its current panel ID
            // so we'll set it in those message headers for better tracking/debugging
            // and update the panel ID for the session (if the session currently is missing a panel id (most cases) we set it to this value as well)
            session.UpdateLastContact();
            // HandlePreLogin compares header.PanelId, not this session value, with the database
            // id, so overwriting here on every packet does not hide a mismatch.
            session.PanelId = header.PanelId;

            // Responses are reported to the session before dispatch, so the session registers the
            // reply even when the handler below does nothing.
            if (PanelPacketTypeHelpers.IsResponse(header.PacketType))
            {
                await session.ReceivedPacket(header.PacketType);
            }

            // Each case forwards to one private handler. A new packet type needs both a case here
            // and a handler, or it falls to the default case and throws.
            switch (header.PacketType)
            {
                // Prelogin is the first handshake step; HandleLogin depends on the MAC address
                // that only a successful prelogin stores on the session.
                case PanelPacketType.Prelogin:
                    await HandlePreLogin(session, header);
                    break;

                case PanelPacketType.Login:
                    await HandleLogin(session, header);
                    break;

                case PanelPacketType.UpdateBootLoader_Ack:
                    await HandleUpdateBootLoader_Ack(session, header);
                    break;
                case PanelPacketType.UpdateBootLoader_Nack:
                    await HandleUpdateBootLoader_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFirmware_Ack:
                    await HandleUpdateFirmware_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorCfgTable_Ack:
                    await HandleUpdateFlashDoorCfgTable_Ack(session, header);
                    break;

                // Keep-alive from the panel; the handler also decides whether to push a new time.
                case PanelPacketType.IsServerThere:
                    await HandleIsServerThere(session, header);
                    break;

                case PanelPacketType.HeresYourNewTime_Ack:
                    await HandleHeresYourNewTimeAck(session, header);
                    break;

                case PanelPacketType.GeneralCommand_Ack:
                    await HandleGeneralCommand_Ack(session, header);
                    break;

                case PanelPacketType.HeresYourNewID_Ack:
                    await HandleHeresYourNewIDAck(session, header);
                    break;

                case PanelPacketType.IsPanelThere_Ack:
                    await HandleIsPanelThereAck(session, header);
                    break;
                case PanelPacketType.IsPanelThere_Ack_WithInfo:
                    await HandleIsPanelThereAckWithInfo(session, header);
                    break;
                case PanelPacketType.Logout:
                    await HandlePanelLogout(session, header);
                    break;
                case PanelPacketType.SendMeFlashContents_Ack:
                    await HandleSendMeFlashContents_Ack(session, header);
                    break;
                case PanelPacketType.SendMeFlashContents_Nack:
                    await HandleSendMeFlashContents_Nack(session, header);
                    break;
                case PanelPacketType.ChangedDoorRelay:
                    await HandleChangedDoorRelayStatus(session, header);
                    break;
                case PanelPacketType.ChangedRelay:
                    await HandleChangedRelay(session, header);
                    break;
                case PanelPacketType.ChangedRelayOtherInfo:
                    await HandleChangedRelayOtherInfo(session, header);
                    break;
                case PanelPacketType.OverrideRelay_Nack:
                    await HandleOverrideRelay_Nack(session, header);
                    break;
                case PanelPacketType.OverrideOneRelay_Ack:
                    await HandleOverrideOneRelay_Ack(session, header);
                    break;
                case PanelPacketType.OverrideRelay_Ack:
                    await HandleOverrideRelay_Ack(session, header);
                    break;
                case PanelPacketType.OverrideFloorTzMode_Ack:
                    await HandleOverrideFloorTzMode_Ack(session, header);
                    break;
                case PanelPacketType.OverrideDoorTzMode_Ack:
                    await HandleOverrideDoorTzMode_Ack(session, header);
                    break;
                case PanelPacketType.OverrideDoorTzMode_Nack:
                    await HandleOverrideDoorTzMode_Nack(session, header);
                    break;
                case PanelPacketType.OverrideDoorTzMode2_Ack:
                    await HandleOverrideDoorTzMode2_Ack(session, header);
                    break;
                case PanelPacketType.OverrideOneDoorTzMode_Ack:
                    await HandleOverrideOneDoorTzMode_Ack(session, header);
                    break;
                // The older fixed-layout door status packet; ChangedDoorStatus2 below carries the
                // variable layout.
                case PanelPacketType.ChangedDoorStatus:
                    await HandleChangedDoorStatusOld(session, header);
                    break;

                case PanelPacketType.SendMeTableValidation_Ack:
                    await HandleSendMeTableValidation_Ack(session, header);
                    break;

                case PanelPacketType.SendMeDoorTzModeOverrideStatus_Ack:
                    await HandleSendMeDoorTzModeOverrideStatus_Ack(session, header);
                    break;

                case PanelPacketType.RelayCommand_Ack:
                    await HandleRelayCommand_Ack(session, header);
                    break;

                case PanelPacketType.BusyNow_Ack:
                    await HandleBusyNowAck(session, header);
                    break;

                case PanelPacketType.NullPacket:
                    await HandleNullPacket(session, header);
                    break;

                case PanelPacketType.ForcedFlashBankErase_Ack:
                    await HandleForcedFlashBankEraseAck(session, header);
                    break;

                case PanelPacketType.ForcedFlashChipErase_Ack:
                    await HandleForcedFlashChipEraseAck(session, header);
                    break;

                case PanelPacketType.Stop_Fire_Alarm_Mode_Ack:
                    await HandleStop_Fire_Alarm_Mode_Ack(session, header);
                    break;

                case PanelPacketType.OverrideRelay2_Ack:
                    await HandleOverrideRelay2Ack(session, header);
                    break;

                case PanelPacketType.Go_Fire_Alarm_Mode_Ack:
                    await HandleGo_Fire_Alarm_ModeAck(session, header);
                    break;

                case PanelPacketType.ForcedFlash2EventErase_Ack:
                    await HandleForcedFlash2EventEraseAck(session, header);
                    break;

                case PanelPacketType.SendMeUserTableInfo_Ack:
                    await HandleSendMeUserTableInfo_Ack(session, header);
                    break;
                case PanelPacketType.SendMeUserTable_Ack:
                    await HandleSendMeUserTable_Ack(session, header);
                    break;

                case PanelPacketType.HeresYourNewTableVersions_Ack:
                    await HandleHeresYourNewTableVersionsAck(session, header);
                    break;

                case PanelPacketType.WhatsYourTableVersions_Ack:
                    await HandleWhatsYourTableVersions_Ack(session, header);
                    break;

                case PanelPacketType.WhatsYourDoorSecurityLevels_Ack:
                    await HandleWhatsYourDoorSecurityLevels_Ack(session, header);
                    break;

                case PanelPacketType.WhatsYourBootloaderVersion_Ack:
                    await HandleWhatsYourBootloaderVersion_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashPanelCfgTable_Ack:
                    await HandleUpdateFlashPanelCfgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashPanelCfgTable_Nack:
                    await HandleUpdateFlashPanelCfgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashIOCfgTable_Ack:
                    await HandleUpdateFlashIOCfgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashIOCfgTable_Nack:
                    await HandleUpdateFlashIOCfgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashReaderCfgTable_Ack:
                    await HandleUpdateFlashReaderCfgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashReaderCfgTable_Nack:
                    await HandleUpdateFlashReaderCfgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserHgTable_Ack:
                    await HandleUpdateFlashUserHgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserHgTable_Nack:
                    await HandleUpdateFlashUserHgTable_Nack(session, header);
                    break;
                case PanelPacketType.HeresYourNewDoorSecurityLevels_Ack:
                    await HandleHeresYourNewDoorSecurityLevelsAck(session, header);
                    break;

                case PanelPacketType.WhatsYourID_Ack:
                    await HandleWhatsYourID_Ack(session, header);
                    break;

                case PanelPacketType.WhatsYourTime_Ack:
                    await HandleWhatsYourTime_Ack(session, header);
                    break;

                case PanelPacketType.TimeDate:
                    await HandleTimeDate(session, header);
                    break;

                case PanelPacketType.UpdateFlashUserTzTable_Nack:
                    await HandleUpdateFlashUserTzTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashUserTzTable_Ack:
                    await HandleUpdateFlashUserTzTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashUserTable_Nack:
                    await HandleUpdateFlashUserTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashUserTable_Ack:
                    await HandleUpdateFlashUserTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashUserNameTable_Nack:
                    await HandleUpdateFlashUserNameTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashUserNameTable_Ack:
                    await HandleUpdateFlashUserNameTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashUserHtzTable_Nack:
                    await HandleUpdateFlashUserHtzTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashUserHtzTable_Ack:
                    await HandleUpdateFlashUserHtzTable_Ack(session, header);
                    break;

                case PanelPacketType.Command1_Ack:
                    await HandleCommand1_Ack(session, header);
                    break;

                case PanelPacketType.Command1_Nack:
                    await HandleCommand1_Nack(session, header);
                    break;

                case PanelPacketType.Command2_Ack:
                    await HandleCommand2_Ack(session, header);
                    break;

                case PanelPacketType.Command2_Nack:
                    await HandleCommand2_Nack(session, header);
                    break;

                case PanelPacketType.Error2_Ack:
                    await HandleError2_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack:
                    await HandleUpdateFlashDeviceCfgBundleTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack:
                    await HandleUpdateFlashDeviceCfgBundleTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorCfgTable_Nack:
                    await HandleUpdateFlashDoorCfgTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashFloorTzTable_Ack:
                    await HandleUpdateFlashFloorTzTable_Ackk(session, header);
                    break;

                case PanelPacketType.UpdateFlashFloorTzTable_Nack:
                    await HandleUpdateFlashFloorTzTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDeviceHgTable_Ack:
                    await HandleUpdateFlashDeviceHgTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDeviceHgTable_Nack:
                    await HandleUpdateFlashDeviceHgTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorHgTable_Ack:
                    await HandleUpdateFlashDoorHgTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorHgTable_Nack:
                    await HandleUpdateFlashDoorHgTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorHtzTable_Ack:
                    await HandleUpdateFlashDoorHtzTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorHtzTable_Nack:
                    await HandleUpdateFlashDoorHtzTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorOtzTable_Ack:
                    await HandleUpdateFlashDoorOtzTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorOtzTable_Nack:
                    await HandleUpdateFlashDoorOtzTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorTzTable_Ack:
                    await HandleUpdateFlashDoorTzTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashDoorTzTable_Nack:
                    await HandleUpdateFlashDoorTzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashFloorHtzTable_Ack:
                    await HandleUpdateFlashFloorHtzTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashFloorHtzTable_Nack:
                    await HandleUpdateFlashFloorHtzTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashOutputHtzTable_Ack:
                    await HandleUpdateFlashOutputHtzTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashInputHtzTable_Ack:
                    await HandleUpdateFlashInputHtzTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashOutputHtzTable_Nack:
                    await HandleUpdateFlashOutputHtzTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashInputHtzTable_Nack:
                    await HandleUpdateFlashInputHtzTable_Nack(session, header);
                    break;

                case PanelPacketType.UpdateFlashElevatorOtzTable_Ack:
                    await HandleUpdateFlashElevatorOtzTable_Ack(session, header);
                    break;

                case PanelPacketType.UpdateFlashElevatorOtzTable_Nack:
                    await HandleUpdateFlashElevatorOtzTable_Nack(session, header);
                    break;

                case PanelPacketType.SendMeDisplayStatus_Ack:
                    await HandleSendMeDisplayStatus_Ack(session, header);
                    break;

                case PanelPacketType.OverrideLcd_Ack:
                    await HandleOverrideLcd_Ack(session, header);
                    break;

                case PanelPacketType.OverrideLcd_Nack:
                    await HandleOverrideLcd_Nack(session, header);
                    break;

                case PanelPacketType.Open_Door_Ack:
                    await HandleOpenDoorAck(session, header);
                    break;

                case PanelPacketType.ChangedDoorInput:
                    await HandleChangedDoorInput(session, header);
                    break;

                case PanelPacketType.ChangedDoorInput2:
                    await HandleChangedDoorInput2(session, header);
                    break;

                case PanelPacketType.ChangedDoorOverride:
                    await HandleChangedDoorOverride(session, header);
                    break;

                case PanelPacketType.ChangedDoorStatus2:
                    await HandleChangedDoorStatus2(session, header);
                    break;

                case PanelPacketType.ChangedIOBoardInput:
                    await HandleChangedIOBoardInputStatus(session, header);
                    break;

                case PanelPacketType.OverrideInputTzMode2_Ack:
                    await HandleOverrideInputTzMode2_Ack(session, header);
                    break;

                case PanelPacketType.ChangedIOBoardRelay:
                    await HandleChangedIOBoardRelayStatus(session, header);
                    break;

                case PanelPacketType.ChangedFloorTzModeStatus:
                    await HandleChangedFloorTzModeStatusStatus(session, header);
                    break;

                case PanelPacketType.UpdateFlashInputTzTable_Ack:
                    await HandleUpdateFlashInputTzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashInputTzTable_Nack:
                    await Handle_UpdateFlashInputTzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashOutputTzTable_Ack:
                    await HandleUpdateFlashOutputTzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashOutputTzTable_Nack:
                    await Handle_UpdateFlashOutputTzTable_Nack(session, header);
                    break;
                case PanelPacketType.ChangeEventReportMode_Ack:
                    await HandleChangeEventModeAck(session, header);
                    break;
                case PanelPacketType.UserControlCommand_Ack:
                    await HandleUserControlCommandAck(session, header);
                    break;
                case PanelPacketType.UserControlCommand_Nack:
                    await HandleUserControlCommandNack(session, header);
                    break;
                case PanelPacketType.SendMeRelayStatus_Ack:
                    await HandleSendMeRelayStatus_Ack(session, header);
                    break;
                case PanelPacketType.ApbCommand_Ack:
                    await HandleApbCommand_Ack(session, header);
                    break;
                case PanelPacketType.ApbCommand_Nack:
                    await HandleApbCommand_Nack(session, header);
                    break;
                case PanelPacketType.ChangedApbInfo:
                    await HandleChangedApbInfo(session, header);
                    break;
                // Event batches are the only packets whose handler catches its own exceptions
                // instead of letting them reach the caller.
                case PanelPacketType.Event:
                    await HandleEvent(session, header);
                    break;
                case PanelPacketType.AperioCommand_Ack:
                    await HandleAperioCommandAck(session, header);
                    break;
                // Reached for any packet type without a case above. The exception carries the type
                // and the session's global identifier, and no response flag is returned.
                default:
                    throw new NoHandlerForCommandException(header.PacketType, session.GlobalIdentifier);
            }

            // Computed from the packet type alone, so a handler that returned early, for example
            // on a too-short payload, still yields the same answer.
            return PanelPacketTypeHelpers.RequiresResponse(header.PacketType);
        }

        #region Handlers Functions
        /// <summary>
        /// Completes synchronously. Task.FromResult(false) serves only as an already finished Task;
        /// the bool inside is never observed because the declared return type is Task.
        /// </summary>
        private Task HandleGeneralCommand_Ack(IPanelSession session, IPanelHeader header)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// First handshake step. Checks run in a fixed order: tenant lookup, tenant enabled, not
        /// already logged in, OEM partner, panel registered, panel id matches. The first failure
        /// sends a rejection and returns, so later checks never run for that panel. Only a full
        /// pass stores MacAddress on the session, and a panel that then sends Login without it is
        /// forced out by HandleLogin.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Prelogin)]
        private async Task HandlePreLogin(IPanelSession session, IPanelHeader header)
        {
            var preLoginCommand = PreLoginPanelCommand.PopulateFieldsFromData(header.Content);
            
            // Firmware dated before 2016 leaves session.IsNewFormat at its prior value, so for
            // those panels the choice between the two rejection packets below rests on the
            // session, not on this payload. The OEM check and model lookups still use the
            // payload's own IsNewFormat.
            if(preLoginCommand.FirmwareVersion.FirmwareDate.Year >= 2016)
            {
                session.IsNewFormat = preLoginCommand.IsNewFormat;
            }

            log.DebugFormat("Panel {0} requested PreLogin", preLoginCommand.MacAddress);

            // Configuration is loaded on each prelogin, and the tenant is chosen by the MAC
            // reported in the payload.
            MultiTenantConfiguration currentConfig = multiTenantConfigurationManager.LoadConfiguration();
            session.Tenant = currentConfig.GetTenantConfigByMAC(preLoginCommand.MacAddress);

            // No tenant owns this MAC, so a default item with Guid.Empty and the
            // MainDatabaseContext connection string takes its place. When multi-tenant
            // configuration is disabled this default is the normal path and the checks below
            // continue; when it is enabled the panel is rejected inside this block.
            if (session.Tenant == null)
            {
                session.Tenant = new MultiTenantConfigurationItem { Id = Guid.Empty, Name = "", Enabled = true };
                session.Tenant.ConnectionString = ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString;
                // Empty lists rather than null, so the default tenant's endpoint and MAC lists can
                // be enumerated as empty.
                session.Tenant.EndPoints = new List<string>();
                session.Tenant.PanelMACs = new List<string>();

                if (currentConfig.Enabled)
                {
                    // Model id 0 goes to the tracker when the model cannot be resolved. That
                    // includes every old-format payload, because only new-format payloads are used
                    // for the firmware-type lookup.
                    int panelModel = 0;

                    if (preLoginCommand.IsNewFormat)
                    {
                        var tPModel = await dataManager.FindPanelModelByFirmwareType(session, preLoginCommand.FirmwareVersion.TypeOfDevice);
                        if (tPModel != null)
                            panelModel = tPModel.Id;
                    }

                    // The unmatched panel is recorded before the rejection packet is sent.
                    unknownPanelTracker.Track(preLoginCommand, panelModel);

                    log.WarnFormat("Panel {0} failed Prelogin. Not associated to tenant", preLoginCommand.MacAddress);

                    // The rejection packet depends on session.IsNewFormat. New-format panels get
                    // PreLoginNotAcknowledged with a null id and the reason as an int; older ones
                    // get ForcedLogout with the same reason as a byte. The same pair, with the
                    // same reason, is used for every rejection below.
                    if (session.IsNewFormat)
                        await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, null, (int)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));
                    else
                        await session.Send(new ForcedLogoutCommand(header.PanelId, (byte)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));

                    return;
                }
            }

            // After the block above the tenant is never null, and the default tenant is created
            // Enabled, so only a configured tenant that is turned off is rejected here.
            if (session.Tenant != null && !session.Tenant.Enabled)
            {
                log.WarnFormat("Panel {0} failed Prelogin. Tenant {1} is disabled.", preLoginCommand.MacAddress, session.Tenant.Name);

                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, null, (int)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, (byte)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));
                
                return;
            }

            // Rejects a new prelogin for a MAC that the state manager still reports as logged in.
            // The existing connection is left as it is.
            if (await stateManager.IsLoggedIn(preLoginCommand.MacAddress))
            {
                log.WarnFormat("Panel {0} failed Prelogin. Panel already logged in", preLoginCommand.MacAddress);

                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, null, (int)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, (byte)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));
                
                return;
            }

            // New-format panels must report the Valnebex OEM partner. Older-format panels skip
            // this check.
            if (preLoginCommand.IsNewFormat && preLoginCommand.OEMPartner != OEMPartner.Valnebex)
            {
                // Besides the rejection, a broadcast notification reports the unsupported panel
                // type for this MAC. Old-format payloads never reach this branch because the test
                // requires IsNewFormat.
                log.InfoFormat("Panel {0} has an invalid OEM Type and is not supported on this system. {1}, {2}", preLoginCommand.MacAddress, preLoginCommand.OEMPartner, OEMPartner.Valnebex);
                await notificationManager.Broadcast(session, NotificationFactory.CommServerNotifications.CreatePanelInvalidPanelTypeNotification(preLoginCommand.MacAddress));

                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, null, (int)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, (byte)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));
                
                return;
            }

            // Unregistered panels are rejected first and tracked afterwards, the reverse of the
            // tenant branch above.
            var panel = await dataManager.FindPanelByMac(session, preLoginCommand.MacAddress, true, false, false);

            if (panel == null)
            {
                log.WarnFormat("Panel {0} failed Prelogin. Panel is not registered", preLoginCommand.MacAddress);

                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, null, (int)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, (byte)NACReasons.DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem));

                int panelModel = 0;

                if (preLoginCommand.IsNewFormat)
                {
                    var tPModel = await dataManager.FindPanelModelByFirmwareType(session, preLoginCommand.FirmwareVersion.TypeOfDevice);
                    if (tPModel != null)
                        panelModel = tPModel.Id;
                }

                unknownPanelTracker.Track(preLoginCommand, panelModel);

                // The invalid-connection broadcast is skipped only when multi-tenant mode is on
                // and the tenant is the Guid.Empty default. Single-tenant mode, or a MAC that
                // matched a tenant but has no panel record, still broadcasts.
                if (multiTenantConfigurationManager.MultiTenantMode && session.Tenant.Id == Guid.Empty)
                    return;

                // New-format prelogins carry the model id and network settings (connection mode,
                // configured IP, subnet mask, gateway, DNS), which go into the notification;
                // old-format ones send only the MAC with all those fields null.
                if (preLoginCommand.IsNewFormat)
                    await notificationManager.Broadcast(session, NotificationFactory.CommServerNotifications.CreatePanelInvalidConnectionAttemptNotification(preLoginCommand.MacAddress, panelModel, preLoginCommand.ConnectionMode, preLoginCommand.PanelConfiguredIP, preLoginCommand.SubnetMask, preLoginCommand.Gateway, preLoginCommand.DNS));
                else
                    await notificationManager.Broadcast(session, NotificationFactory.CommServerNotifications.CreatePanelInvalidConnectionAttemptNotification(preLoginCommand.MacAddress, null, null, null, null, null, null));
                
                return;
            }

            // The header id must equal the database id. On mismatch the panel gets
            // PreLoginNotAcknowledged carrying the correct database id and no reason code, in both
            // formats, and the prelogin ends without storing the MAC. session.PanelId here equals
            // header.PanelId, because HandleCommand set it from this same header.
            if ((long)header.PanelId != panel.Id)
            {
                log.InfoFormat("Panel {0} Prelogin failed due to invalid panel id, fixing now.", preLoginCommand.MacAddress);

                await session.Send(new PreLoginNotAcknowledgedCommand(session.PanelId, panel.Id, null));
                return;
            }

            log.InfoFormat("Panel {0} Prelogin success", preLoginCommand.MacAddress);
            
            // save up our values in this session so that we don't have to keep looking them up
            // any time we need these values
            session.MacAddress = preLoginCommand.MacAddress;
            // MacAddress stored here is what HandleLogin checks before accepting a login.
            // IpAddress is left unchanged when the payload carries no actual IP.
            session.PanelId = header.PanelId;
            if (preLoginCommand.PanelActualIP != null)
                session.IpAddress = preLoginCommand.PanelActualIP.ToString();

            // Only a prelogin that passed every check above gets this acknowledgment.
            await session.Send(new PreLoginAcknowledgeCommand(session.PanelId));
        }

        /// <summary>
        /// Second handshake step, valid only after a successful prelogin on this same session;
        /// otherwise the panel is forced out. The order matters: time zone, customer, site,
        /// partition, model and key are put on the session before AddConnection registers it and
        /// before any trigger, notification or report reads it, and the login acknowledgment is
        /// sent only after the logged-in notification and the realtime connect report.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Login)]
        private async Task HandleLogin(IPanelSession session, IPanelHeader header)
        {
            if (!string.IsNullOrEmpty(session.MacAddress))
            {
                // Parsed with the format recorded at prelogin. The session flag is then replaced
                // by the login payload's own value, which the APB branch here and
                // HandleHeresYourNewTableVersionsAck read later.
                var loginCommand = LoginPanelCommand.PopulateFieldsFromData(header.Content, session.IsNewFormat);
                session.Version = loginCommand.FirmwareVersion;
                session.IsNewFormat = loginCommand.NewFormat;
                // Any AES mode other than Disabled marks the session as encrypted.
                session.IsEncypted = loginCommand.AesMode != AESMode.Disabled;

                // If the panel record is gone between prelogin and login, the handler returns with
                // no acknowledgment and no logout.
                var panelFromDB = await dataManager.FindPanelByMac(session, session.MacAddress, true, false, true);
                if (panelFromDB == null)
                    return;

                // An encrypted login with no stored AES key throws DecryptionFailedException
                // before anything is added to the session. The exception is not caught here and
                // propagates out of HandleCommand.
                if (loginCommand.AesMode != AESMode.Disabled)
                {
                    if (string.IsNullOrEmpty(panelFromDB.AesKey))
                    {
                        throw new DecryptionFailedException();
                    }
                }

                // The site's time zone name is looked up and stored on the session.
                var site = await dataManager.FindSite(session, panelFromDB.SiteId);

                session.TimeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
                session.CustomerId = panelFromDB.CustomerId;
                session.SiteId = panelFromDB.SiteId;
                session.PartitionId = panelFromDB.PartitionId;
                session.PanelModel = panelFromDB.PanelModel;

                // The stored key string is converted and placed on the session whether or not AES
                // is enabled for this login.
                session.EncryptionKey = panelFromDB.AesKey.ToByteArray();

                // Registers the fully populated session with the state manager.
                await stateManager.AddConnection(session);

                // Minimum firmware for this model's device type. FirmwareOlderThanCommServer is
                // evaluated against it three times below: for the realtime report, the update
                // notifier and the database record.
                var minFirmwareVersion = SystemLimitations.FirmwareLimitations.MinFirmwareVersionFor(panelFromDB.PanelModel.FirmwareDeviceType);

                // Fires the Connected panel trigger through the linking manager, resolved at call
                // time.
                await IOC.R<ILinkingManager>().TriggerPanel(session, PanelTriggers.Connected, null);

                // The logged-in notification is built from the site and panel records loaded
                // above.
                await notificationManager.SendNotifications(session, panelFromDB, NotificationFactory.CommServerNotifications.CreatePanelLoggedInNotification(site, panelFromDB));

                await realtimeReporter.PanelConnected(session, loginCommand.FirmwareOlderThanCommServer(minFirmwareVersion));

                // A panel that reports its clock out of sync gets the acknowledgment variant
                // carrying current UTC time and the site's time zone; otherwise it gets the plain
                // acknowledgment.
                if (!loginCommand.PanelTimeInSync)
                    await session.Send(new LoginAcknowledgeWithNewTimeCommand(session.PanelId, DateTime.UtcNow, SystemTimeZoneHelper.FindTimeZoneByStandardName(panelFromDB.Site.TimeZone), null));
                else
                    await session.Send(new LoginAcknowledgeCommand(session.PanelId));

                firmwareUpdateNotifier.Connected(session, loginCommand.FirmwareOlderThanCommServer(minFirmwareVersion));

                // Records connection time, firmware version, the out-of-date flag and the IP
                // address stored at prelogin. The panel id is narrowed to int for this call.
                await dataManager.UpdatePanelConnectionInfo(session, (int)session.PanelId, DateTime.UtcNow, loginCommand.FirmwareVersion, loginCommand.FirmwareOlderThanCommServer(minFirmwareVersion), session.IpAddress);

                // The firmware update manager is told about the login after the acknowledgment has
                // been sent.
                panelUpdateManager.PanelLoggedIn(session);

                // Asks the panel for its table versions. The answer arrives as
                // WhatsYourTableVersions_Ack, and that handler decides whether tables are pushed.
                await session.Send(new WhatsYourTableVersionsCommand(session.PanelId));

                // APB positions are pushed at login only for new-format ODM or TDM panels with at
                // least one door supporting APB. The same test runs again when the panel
                // acknowledges new table versions.
                if (session.IsNewFormat)
                {
                    if (session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM || session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM)
                    {
                        var hasDoorsSupportingAPB = await dataManager.HasDoorsSupportingAPB(session, panelFromDB.Id);
                        if (hasDoorsSupportingAPB)
                            await apbManager.SendPositionsToPanel(session);
                    }
                }

                // Last step of the login: asks the status manager, resolved at call time, to
                // refresh this panel's status.
                await IOC.R<IStatusManager>().ForcePanelStatusRefresh(session, session.PanelId);
            }
            else
            {
                // Login without a successful prelogin on this session. ForcedLogout is sent with
                // the session's panel id and no reason.
                await session.Send(new ForcedLogoutCommand(session.PanelId));
            }
        }

        /// <summary>
        /// The keep-alive is always acknowledged first. Then, if the session says a time sync is
        /// due and the panel record exists, the current UTC time and site time zone are sent and
        /// KeepAliveCount is reset to 0; otherwise the count goes up by one. When a sync is due but
        /// the record is missing, neither happens and the count stays as it was.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.IsServerThere)]
        private async Task HandleIsServerThere(IPanelSession session, IPanelHeader header)
        {
            await session.Send(new AreYouStillThereAcknowledgeCommand(session.PanelId));

            if (session.ShouldSyncTime)
            {
                var panel = await dataManager.FindPanelByMac(session, session.MacAddress, true, false, false);
                if (panel != null)
                {
                    await session.Send(new HeresYourNewTimeCommand(session.PanelId, DateTime.UtcNow, SystemTimeZoneHelper.FindTimeZoneByStandardName(panel.Site.TimeZone), null));
                    session.KeepAliveCount = 0;
                }
            }
            else
            {
                session.KeepAliveCount++;
            }
        }

        /// <summary>
        /// The HeresYourNewTime packet comes from HandleIsServerThere. Its acknowledgment needs no
        /// follow-up.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.HeresYourNewTime_Ack)]
        private Task HandleHeresYourNewTimeAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Completes at once, with nothing to record for the new id.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.HeresYourNewID_Ack)]
        private Task HandleHeresYourNewIDAck(IPanelSession session, IPanelHeader header)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Like the other empty handlers in this region, this gives the packet type a case so
        /// HandleCommand does not throw NoHandlerForCommandException. Response bookkeeping, if the
        /// helper classes the type as a response, has already happened before dispatch.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.AperioCommand_Ack)]
        private Task HandleAperioCommandAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// The panel's busy reply is accepted with no further action.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.BusyNow_Ack)]
        private Task HandleBusyNowAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.ChangeEventReportMode_Ack)]
        private Task HandleChangeEventModeAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Erase acknowledgments, here and in the flash bank and chip erase handlers below, are not
        /// followed by any server action.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ForcedFlash2EventErase_Ack)]
        private Task HandleForcedFlash2EventEraseAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UserControlCommand_Ack)]
        private Task HandleUserControlCommandAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UserControlCommand_Nack)]
        private Task HandleUserControlCommandNack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.ForcedFlashBankErase_Ack)]
        private Task HandleForcedFlashBankEraseAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.ForcedFlashChipErase_Ack)]
        private Task HandleForcedFlashChipEraseAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideRelay2_Ack)]
        private Task HandleOverrideRelay2Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Fire alarm mode acknowledgments, for both entering and stopping, complete without work.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Go_Fire_Alarm_Mode_Ack)]
        private Task HandleGo_Fire_Alarm_ModeAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.HeresYourNewDoorSecurityLevels_Ack)]
        private Task HandleHeresYourNewDoorSecurityLevelsAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Runs after the panel confirms new table versions. APB positions are sent again under the
        /// same conditions as at login: new-format session, ODM or TDM model, and at least one door
        /// supporting APB. The panel id comes from the session, narrowed to int, because no panel
        /// record is loaded here.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.HeresYourNewTableVersions_Ack)]
        private async Task HandleHeresYourNewTableVersionsAck(IPanelSession session, IPanelHeader header)
        {
            if (session.IsNewFormat)
            {
                if (session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM || session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM)
                {
                    var hasDoorsSupportingAPB = await dataManager.HasDoorsSupportingAPB(session, (int)session.PanelId);
                    if (hasDoorsSupportingAPB)
                        await apbManager.SendPositionsToPanel(session);
                }
            }
        }

        /// <summary>
        /// Both panel-presence replies, with and without info, complete without reading their
        /// content.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.IsPanelThere_Ack)]
        private Task HandleIsPanelThereAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.IsPanelThere_Ack_WithInfo)]
        private Task HandleIsPanelThereAckWithInfo(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Logout is only acknowledged. Nothing here removes the session from the state manager or
        /// changes session fields.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Logout)]
        private async Task HandlePanelLogout(IPanelSession session, IPanelHeader header)
        {
            await session.Send(new LogoutAcknowledgeCommand(session.PanelId));
        }
        
        /// <summary>
        /// Logged as a warning with the session's MAC and otherwise ignored. HandleCommand still
        /// returns the response flag for this type.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.NullPacket)]
        private Task HandleNullPacket(IPanelSession session, IPanelHeader header)
        {
            log.WarnFormat("Null Packet Received by panel {0}", session.MacAddress);
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// The door-open acknowledgment completes without work.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Open_Door_Ack)]
        private Task HandleOpenDoorAck(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideFloorTzMode_Ack)]
        private Task HandleOverrideFloorTzMode_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideDoorTzMode2_Ack)]
        private Task HandleOverrideDoorTzMode2_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideDoorTzMode_Ack)]
        private Task HandleOverrideDoorTzMode_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideDoorTzMode_Nack)]
        private Task HandleOverrideDoorTzMode_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideLcd_Ack)]
        private Task HandleOverrideLcd_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideLcd_Nack)]
        private Task HandleOverrideLcd_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Override acknowledgments for doors, relays, floors and the LCD display, in this group
        /// and nearby, complete without reading content.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.OverrideOneDoorTzMode_Ack)]
        private Task HandleOverrideOneDoorTzMode_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideOneRelay_Ack)]
        private Task HandleOverrideOneRelay_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.RelayCommand_Ack)]
        private Task HandleRelayCommand_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideRelay_Ack)]
        private Task HandleOverrideRelay_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.OverrideRelay_Nack)]
        private Task HandleOverrideRelay_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.SendMeDisplayStatus_Ack)]
        private Task HandleSendMeDisplayStatus_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.SendMeDoorTzModeOverrideStatus_Ack)]
        private Task HandleSendMeDoorTzModeOverrideStatus_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.SendMeFlashContents_Ack)]
        private Task HandleSendMeFlashContents_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.SendMeFlashContents_Nack)]
        private Task HandleSendMeFlashContents_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.SendMeRelayStatus_Ack)]
        private Task HandleSendMeRelayStatus_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// The table validation reply completes without reading content.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.SendMeTableValidation_Ack)]
        private Task HandleSendMeTableValidation_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.SendMeUserTable_Ack)]
        private Task HandleSendMeUserTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.SendMeUserTableInfo_Ack)]
        private Task HandleSendMeUserTableInfo_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.Stop_Fire_Alarm_Mode_Ack)]
        private Task HandleStop_Fire_Alarm_Mode_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// The panel's time-date report is acknowledged, but its content is not read.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.TimeDate)]
        private async Task HandleTimeDate(IPanelSession session, IPanelHeader header)
        {
            await session.Send(new TimeDateAcknowledgeCommand(session.PanelId));
        }

        /// <summary>
        /// Bootloader and firmware update acknowledgments complete here without reading content.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.UpdateBootLoader_Ack)]
        private Task HandleUpdateBootLoader_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateBootLoader_Nack)]
        private Task HandleUpdateBootLoader_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFirmware_Ack)]
        private Task HandleUpdateFirmware_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// The table flash acknowledgments and rejections from here on complete without work,
        /// except the panel config table acknowledgment, which may store a new AES key.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorCfgTable_Ack)]
        private Task HandleUpdateFlashDoorCfgTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorCfgTable_Nack)]
        private Task HandleUpdateFlashDoorCfgTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorHgTable_Ack)]
        private Task HandleUpdateFlashDoorHgTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorHgTable_Nack)]
        private Task HandleUpdateFlashDoorHgTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorHtzTable_Ack)]
        private Task HandleUpdateFlashDoorHtzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorHtzTable_Nack)]
        private Task HandleUpdateFlashDoorHtzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorOtzTable_Ack)]
        private Task HandleUpdateFlashDoorOtzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorOtzTable_Nack)]
        private Task HandleUpdateFlashDoorOtzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorTzTable_Ack)]
        private Task HandleUpdateFlashDoorTzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorTzTable_Nack)]
        private Task HandleUpdateFlashDoorTzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashIOCfgTable_Ack)]
        private Task HandleUpdateFlashIOCfgTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashInputTzTable_Ack)]
        private Task HandleUpdateFlashInputTzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashInputTzTable_Nack)]
        private Task Handle_UpdateFlashInputTzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashOutputTzTable_Ack)]
        private Task HandleUpdateFlashOutputTzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashOutputTzTable_Nack)]
        private Task Handle_UpdateFlashOutputTzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashIOCfgTable_Nack)]
        private Task HandleUpdateFlashIOCfgTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// A pending NewKey on the session is written to the database only when the panel
        /// acknowledges the config table, then cleared so a later acknowledgment does not write it
        /// again. The database update uses the session's panel id narrowed to int.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.UpdateFlashPanelCfgTable_Ack)]
        private async Task HandleUpdateFlashPanelCfgTable_Ack(IPanelSession session, IPanelHeader header)
        {
            // if we just updated a key, we can save it to the database since we know the door accepted the update
            if (!string.IsNullOrEmpty(session.NewKey))
            {
                await dataManager.UpdateAESKey(session, (int)session.PanelId, session.NewKey);
                session.NewKey = null;
            }
        }

        /// <summary>
        /// Does not touch session.NewKey, so a pending key survives a rejection and would be saved
        /// by the next acknowledgment of this table.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.UpdateFlashPanelCfgTable_Nack)]
        private Task HandleUpdateFlashPanelCfgTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashReaderCfgTable_Ack)]
        private Task HandleUpdateFlashReaderCfgTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashReaderCfgTable_Nack)]
        private Task HandleUpdateFlashReaderCfgTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserHgTable_Ack)]
        private Task HandleUpdateFlashUserHgTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserHgTable_Nack)]
        private Task HandleUpdateFlashUserHgTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Door input changes of this type are accepted and discarded; ChangedDoorInput2 below is
        /// handled the same way.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedDoorInput)]
        private Task HandleChangedDoorInput(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();

        }

        [HandlesCommandOfType(PanelPacketType.ChangedDoorInput2)]
        private Task HandleChangedDoorInput2(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Reads a 16-bit relay on/off bitmask at bytes 4–5 and a 16-bit port on/off bitmask at
        /// bytes 8–9. At least 10 bytes are required; null or shorter content is ignored. One
        /// OutputStatus is reported for each of relays 0–15, including relays whose bits are clear.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedRelay)]
        private async Task HandleChangedRelay(IPanelSession session, IPanelHeader header)
        {
            if (header.Content == null || header.Content.Length < 8 + sizeof(short))
                return;

            // BitConverter reads in the machine's byte order; on a little-endian host bytes 4–5
            // holding 0x05, 0x00 give 0x0005.
            var relayOnOffFlags = BitConverter.ToInt16(header.Content, 4);
            var portOnOffFlags = BitConverter.ToInt16(header.Content, 8);

            // The mask walks bit 0 to bit 15 as relayIndex goes 0 to 15. For example,
            // relayOnOffFlags 0x0005 reports relays 0 and 2 On and the other fourteen Off.
            ushort mask = 0x0001;
            for (uint relayIndex = 0; relayIndex < 16; relayIndex++)
            {
                var relayOnOff = ((relayOnOffFlags & mask) == mask) ? OffOn.On : OffOn.Off;
                var relayPortOnOff = ((portOnOffFlags & mask) == mask) ? OffOn.On : OffOn.Off;

                // Only the on/off and port values are filled; the three override arguments are
                // null, so this report carries no override information.
                await realtimeReporter.OutputStatus(session, relayIndex, relayOnOff, relayPortOnOff, null, null, null);

                mask = (ushort)(mask << 1);
            }
        }

        /// <summary>
        /// Reads five 16-bit bitmasks at byte offsets 0, 4, 8, 12 and 16, so at least 18 bytes are
        /// required; null or shorter content is ignored. Relays whose overrideable bit is clear are
        /// skipped. For the others only the three override values are reported, and on/off and port
        /// are left null.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedRelayOtherInfo)]
        private async Task HandleChangedRelayOtherInfo(IPanelSession session, IPanelHeader header)
        {
            if (header.Content == null || header.Content.Length < 16 + sizeof(short))
                return;

            var overrideableFlag = BitConverter.ToInt16(header.Content, 0);
            var allowedOnOffFlag = BitConverter.ToInt16(header.Content, 4); // can the port be on/off - if not it is an NC ( Normally Closed port, otherwise it is an NO, Normally Open Port )
            var overrideEnabledFlag = BitConverter.ToInt16(header.Content, 8);
            var overrideOnOffFlag = BitConverter.ToInt16(header.Content, 12);
            var overrideAllowedFlag = BitConverter.ToInt16(header.Content, 16);

            ushort mask = 0x0001;
            for (uint relayIndex = 0; relayIndex < 16; relayIndex++)
            {
                // For example, overrideableFlag 0x0003 reports relays 0 and 1 and nothing for
                // relays 2–15.
                if ((overrideableFlag & mask) > 0)
                {
                    var relayOnOffAllowed = ((allowedOnOffFlag & mask) == mask);

                    var overrideOn = ((overrideEnabledFlag & mask) == mask) ? OffOn.On : OffOn.Off;
                    var overrideOnOff = ((overrideOnOffFlag & mask) == mask) ? OffOn.On : OffOn.Off;
                    var overrideAllow = ((overrideAllowedFlag & mask) == mask) ? OffOn.On : OffOn.Off;

                    await realtimeReporter.OutputStatus(session, relayIndex, null, null, overrideOn, overrideOnOff, overrideAllow);
                }

                mask = (ushort)(mask << 1);
            }
        }

        /// <summary>
        /// Covers eight doors: bit n of byte 0 says door n is overridden, bit n of byte 1 says the
        /// override resumes at the next schedule, and bytes 4–11 hold each door's time-zone mode.
        /// At least 12 bytes are required; null or shorter content is ignored.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedDoorOverride)]
        private async Task HandleChangedDoorOverride(IPanelSession session, IPanelHeader header)
        {
            if (header.Content == null || header.Content.Length < 4 + 8)
                return;

            var isDoorsEnabled = header.Content[0];
            var numDoors = header.Content[1];

            // A BitArray built from one byte maps the least significant bit to index 0, so a byte
            // 0 of 0x05 marks doors 0 and 2 as overridden.
            var enable = new BitArray(header.Content.Take(1).ToArray()); //byte 0
            var resume = new BitArray(header.Content.Skip(1).Take(1).ToArray()); //byte 1
            var start = 4;

            for (uint doorIndex = 0; doorIndex < 8; doorIndex++)
            {
                var isOverriden = enable.Get((int)doorIndex);
                var overrideResumesNextSchedule = resume.Get((int)doorIndex);

                DoorTimeZoneMode doorMode = (DoorTimeZoneMode)header.Content[start + doorIndex];
                var overrideType = OverrideType.NoOverride;

                // For example, enable 0x03 and resume 0x02 give door 0 OverriddenUntilResume, door
                // 1 OverriddenUntilNextSchedule and doors 2–7 NoOverride. A resume bit on a door
                // that is not overridden has no effect.
                if (isOverriden && !overrideResumesNextSchedule)
                {
                    overrideType = OverrideType.OverriddenUntilResume;
                }
                else if (isOverriden && overrideResumesNextSchedule)
                {
                    overrideType = OverrideType.OverriddenUntilNextSchedule;
                }

                // The mode is forwarded only for an overridden door; NoOverride reports a null
                // mode. Door status is always null in this report.
                await realtimeReporter.DoorStatus(session, doorIndex, null, overrideType, overrideType == OverrideType.NoOverride ? null : (DoorTimeZoneMode?)doorMode);
            }
        }

        /// <summary>
        /// Fixed 16-byte layout: bytes 0–7 are door statuses and bytes 8–15 the matching time-zone
        /// modes. A door whose status byte maps to DoorStatus.Unknown is not reported at all, so
        /// its mode is dropped too.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedDoorStatus)]
        private async Task HandleChangedDoorStatusOld(IPanelSession session, IPanelHeader header)
        {
            if (header.Content == null || header.Content.Length < 16)
                return;

            for (uint doorIndex = 0; doorIndex < 8; doorIndex++)
            {
                DoorStatus doorStatus = (DoorStatus)header.Content[doorIndex];
                DoorTimeZoneMode doorMode = (DoorTimeZoneMode)header.Content[doorIndex + 8];

                if (doorStatus != DoorStatus.Unknown)
                {
                    await realtimeReporter.DoorStatus(session, doorIndex, doorStatus, null, doorMode);
                }
            }
        }

        /// <summary>
        /// The first byte selects the layout. Its tens digit gives the door count (0 for 1, 1 for
        /// 2, 2 for 4, 3 for 8) and its units digit the kind: 1 for door statuses, 2 for time-zone
        /// modes with resume times. Any other first byte leaves the count at 0, so nothing is
        /// reported. Null content makes the MemoryStream constructor throw.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedDoorStatus2)]
        private async Task HandleChangedDoorStatus2(IPanelSession session, IPanelHeader header)
        {
            using (var ms = new MemoryStream(header.Content))
            {
                using (var parser = new ByteParser(ms))
                {
                    var typeOfElements = parser.ReadByte();

                    var typeOfCommand = 0;
                    var numOfDoors = 0;

                    // For example, 21 selects four doors of status data and 32 eight doors of
                    // time-zone data.
                    switch (typeOfElements)
                    {
                        case 1:
                            numOfDoors = 1;
                            typeOfCommand = 1;
                            break;
                        case 2:
                            numOfDoors = 1;
                            typeOfCommand = 2;
                            break;
                        case 11:
                            numOfDoors = 2;
                            typeOfCommand = 1;
                            break;
                        case 12:
                            numOfDoors = 2;
                            typeOfCommand = 2;
                            break;
                        case 21:
                            numOfDoors = 4;
                            typeOfCommand = 1;
                            break;
                        case 22:
                            numOfDoors = 4;
                            typeOfCommand = 2;
                            break;
                        case 31:
                            numOfDoors = 8;
                            typeOfCommand = 1;
                            break;
                        case 32:
                            numOfDoors = 8;
                            typeOfCommand = 2;
                            break;

                    }

                    for (uint doorIndex = 0; doorIndex < numOfDoors; doorIndex++)
                    {
                        if (typeOfCommand == 1)
                        {
                            // Status kind: one enum per door is read in sequence after the type
                            // byte. Unknown entries are not reported but still consume their
                            // place, so later doors keep their indexes.
                            DoorStatus doorStatus = parser.ReadEnum<DoorStatus>();

                            if (doorStatus != DoorStatus.Unknown)
                            {
                                await realtimeReporter.DoorStatus(session, doorIndex, doorStatus, null, null);
                            }
                        }
                        else if (typeOfCommand == 2)
                        {

                            // Time-zone kind: the positions passed to MoveTo are 1 for door 0 and
                            // 2n for door n above 0, and the 16-bit resume time is read at that
                            // position plus numOfDoors. With two doors: door 0's mode at 1 and
                            // resume at 3, door 1's mode at 2 and resume at 4.
                            var doorTimeZoneByte = parser.MoveTo((int)(doorIndex * 2) + (doorIndex == 0 ? sizeof(byte) : 0)).ReadByte();
                            ushort resumeTime = parser.MoveTo((int)(doorIndex * 2) + (doorIndex == 0 ? sizeof(byte) : 0) + numOfDoors).ReadUInt16();
                            DoorTimeZoneMode doorTimeZone;
                            // Bit 0x10 means overridden until the next schedule and is tested
                            // first; it is subtracted to get the mode, and the resume time is
                            // passed along. Bit 0x20 means overridden until resume, with no resume
                            // time. For example, 0x13 gives mode 3 until the next schedule, 0x23
                            // mode 3 until resume, and 0x03 mode 3 with no override type. A byte
                            // with both bits, 0x30, takes the first branch and keeps 0x20 in the
                            // mode.
                            if ((doorTimeZoneByte & 0x10) == 0x10)
                            {
                                doorTimeZone = (DoorTimeZoneMode)(doorTimeZoneByte - 0x10);
                                await realtimeReporter.DoorStatus(session, doorIndex, null, OverrideType.OverriddenUntilNextSchedule, (DoorTimeZoneMode?)doorTimeZone, resumeTime);
                            }
                            else if ((doorTimeZoneByte & 0x20) == 0x20)
                            {
                                doorTimeZone = (DoorTimeZoneMode)(doorTimeZoneByte - 0x20);
                                await realtimeReporter.DoorStatus(session, doorIndex, null, OverrideType.OverriddenUntilResume, (DoorTimeZoneMode?)doorTimeZone);
                            }
                            else
                            {
                                doorTimeZone = (DoorTimeZoneMode)doorTimeZoneByte;
                                await realtimeReporter.DoorStatus(session, doorIndex, null, null, (DoorTimeZoneMode?)doorTimeZone);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Door relay changes are accepted and discarded.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedDoorRelay)]
        private Task HandleChangedDoorRelayStatus(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// The first byte selects what follows: one status byte per input, or an 8-byte bitmask.
        /// Unmanaged doors for the panel are fetched before the switch for every subtype, including
        /// those that never use them. Subtypes not listed are ignored, and empty content returns
        /// before any lookup.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedIOBoardInput)]
        private async Task HandleChangedIOBoardInputStatus(IPanelSession session, IPanelHeader header)
        {
            if (header.Content.Length == 0)
                return;

            var subChangeType = header.Content[0];

            // Resolves a fresh IPanelDataManager instead of using the field. The result lets
            // inputs wired to unmanaged doors be reported as door status.
            var unmanagedDoors = await IOC.R<IPanelDataManager>().FindUnmanagedDoorsForPanel(session, session.PanelId);

            switch (subChangeType)
            {
                // Subtype 0: byte i, counting from 1, is the status of input index i−1, so byte 1
                // is input 0. If an unmanaged door has that PanelIndex, the input becomes that
                // door's Open (On) or Closed (Off) status, and any other status for it is dropped.
                case 0: // I/O Board Inputs 1 - 31
                    for (var i = 1; i < header.Content.Length; i++)
                    {
                        var inputIndex = i - 1;
                        var status = (InputStatus)header.Content[i];

                        var associatedDoor = unmanagedDoors.Where(a => a.PanelIndex == inputIndex).FirstOrDefault();

                        if (associatedDoor == null)
                            await realtimeReporter.InputStatus(session, (uint)inputIndex, status, null, null);
                        else
                        {
                            if (status == InputStatus.On || status == InputStatus.Off)
                                await realtimeReporter.UnmanagedDoorStatus(session, associatedDoor.Id, (status == InputStatus.On) ? DoorStatus.Open : DoorStatus.Closed);
                        }
                    }
                    break;
                // Subtype 1 is the same with indexes shifted by 31, so byte 1 is input index 31
                // and byte 31 is input 61.
                case 1: // I/O Board Inputs 32 - 62
                    for (var i = 1; i < header.Content.Length; i++)
                    {
                        var inputIndex = i + 31 - 1;
                        var status = (InputStatus)header.Content[i];

                        var associatedDoor = unmanagedDoors.Where(a => a.PanelIndex == inputIndex).FirstOrDefault();

                        if (associatedDoor == null)
                            await realtimeReporter.InputStatus(session, (uint)inputIndex, status, null, null);
                        else
                        {
                            if (status == InputStatus.On || status == InputStatus.Off)
                                await realtimeReporter.UnmanagedDoorStatus(session, associatedDoor.Id, (status == InputStatus.On) ? DoorStatus.Open : DoorStatus.Closed);
                        }
                    }
                    break;
                // Subtype 3 reports each byte under its own position, so byte 1 becomes input 1,
                // and makes no unmanaged-door lookup.
                case 3: // I/O Board Input 63
                    for (var i = 1; i < header.Content.Length; i++)
                    {
                        await realtimeReporter.InputStatus(session, (uint)i, (InputStatus)header.Content[i], null, null);
                    }
                    break;
                // Subtype 10: up to eight bytes after the subtype form a bitmask of up to 64
                // inputs, reported in the last OffOn argument. For example, byte 1 = 0x81 turns
                // inputs 0 and 7 On. Fewer bytes shrink the count, so 3 bytes cover inputs 0–23.
                case 10: // I/O Board Inputs ALLOW ?
                    var inputEnableBits = new BitArray(header.Content.Skip(1).Take(8).ToArray());
                    for (var i = 0; i < 64 && i < inputEnableBits.Length; i++)
                    {
                        await realtimeReporter.InputStatus(session, (uint)i, null, null, inputEnableBits[i] ? OffOn.On : OffOn.Off);
                    }
                    break;
                // Subtype 12 uses the same bitmask layout but reports it in the middle OffOn
                // argument.
                case 12: // I/O Board Inputs OVERRIDE ALLOW ?
                    var inputOverrideEnableBits = new BitArray(header.Content.Skip(1).Take(8).ToArray());
                    for (var i = 0; i < 64 && i < inputOverrideEnableBits.Length; i++)
                    {
                        await realtimeReporter.InputStatus(session, (uint)i, null, inputOverrideEnableBits[i] ? OffOn.On : OffOn.Off, null);
                    }
                    break;
            }
        }

        [HandlesCommandOfType(PanelPacketType.OverrideInputTzMode2_Ack)]
        private Task HandleOverrideInputTzMode2_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// The first byte selects the layout: 10 is an on/off bitmask, 12 three override bitmasks,
        /// 30 an on/off byte for eight outputs, and 11 is ignored. Any other value does nothing,
        /// and empty content returns at once.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedIOBoardRelay)]
        private async Task HandleChangedIOBoardRelayStatus(IPanelSession session, IPanelHeader header)
        {
            if (header.Content.Length == 0)
                return;

            var subChangeType = header.Content[0];

            switch (subChangeType)
            {
                case 10: // I/O Board Outputs ON / OFF
                    // Up to eight bytes give up to 64 outputs, bit 0 of byte 1 being output 0;
                    // override fields are left null.
                    var relayOnOffBits = new BitArray(header.Content.Skip(1).Take(8).ToArray());
                    for (var i = 0; i < 64 && i < relayOnOffBits.Length; i++)
                    {
                        await realtimeReporter.OutputStatus(session, (uint)i, relayOnOffBits[i] ? OffOn.On : OffOn.Off, null, null, null, null);
                    }
                    break;
                case 12: // I/O Board Outputs OVERRIDE ALLOW / ON / OFF
                    var relayOverrideEnableBits = new BitArray(header.Content.Skip(1).Take(8).ToArray());
                    // Three consecutive 8-byte blocks at offsets 1, 9 and 17. The count is the
                    // shortest block, so 20-byte content (blocks of 8, 8 and 3 bytes) reports
                    // outputs 0–23 only, and content of 17 bytes or fewer leaves the third block
                    // empty and reports none.
                    var relayOverrideOnOffBits = new BitArray(header.Content.Skip(9).Take(8).ToArray());
                    var relayOverrideAllowedBits = new BitArray(header.Content.Skip(17).Take(8).ToArray());
                    var relayOverrideCount = Math.Min(relayOverrideEnableBits.Length, Math.Min(relayOverrideOnOffBits.Length, relayOverrideAllowedBits.Length));
                    for (var i = 0; i < 64 && i < relayOverrideCount; i++)
                    {
                        await realtimeReporter.OutputStatus(session, (uint)i, null, null, relayOverrideEnableBits[i] ? OffOn.On : OffOn.Off, relayOverrideOnOffBits[i] ? OffOn.On : OffOn.Off, relayOverrideAllowedBits[i] ? OffOn.On : OffOn.Off);
                    }
                    break;
                case 30:  // IO BOARD ONLY
                    // Takes every remaining byte but reports only the first eight bits, the bits
                    // of byte 1, as outputs 0–7.
                    var relayOnOffs = new BitArray(header.Content.Skip(1).ToArray());
                    for (var i = 0; i < 8 && i < relayOnOffs.Length; i++)
                    {
                        await realtimeReporter.OutputStatus(session, (uint)i, relayOnOffs[i] ? OffOn.On : OffOn.Off, null, null, null, null);
                    }
                    break;
                case 11: // REF DIOBoardRelayInfoResponseChangedStatus - nothing to do with this since it is internal communication
                    break;
            }
        }

        /// <summary>
        /// Byte 0 is read as a panel index, bytes 1 and 2 give the first and last relay index, and
        /// each later byte is one relay's floor mode. The loop stops at the last relay or when
        /// bytes run out, whichever comes first. Null content or fewer than 3 bytes is ignored.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedFloorTzModeStatus)]
        private async Task HandleChangedFloorTzModeStatusStatus(IPanelSession session, IPanelHeader header)
        {
            if (header.Content == null || header.Content.Length < 3)
                return;

            var panelIndex = header.Content[0];

            var startRelayIndex = header.Content[1];
            var endRelayIndex = header.Content[2];

            var content = 0;

            // For example, start 5, end 7 and mode bytes 0x22, 250, 0x11: relay 5 is OverrideOn
            // mode 2, relay 6 is skipped because 250 is at least 200 but still advances content,
            // and relay 7 is OverrideAutoResume mode 1.
            for (uint relayIndex = startRelayIndex; relayIndex <= endRelayIndex && 3 + content < header.Content.Length; relayIndex++)
            {
                // Generating 200 since there is won't be a floor that would use such a big number ( Floors max 62, Unlimited here used 242 )
                if (header.Content[3 + content] < 200)
                {
                    int mode = header.Content[3 + content];

                    var overrideStatus = FloorStatus.OverrideOff;

                    // Values 32–199 subtract 32 and mean OverrideOn, 16–31 subtract 16 and mean
                    // OverrideAutoResume, and 0–15 keep their value with OverrideOff.
                    if ((mode - 32) >= 0)
                    {
                        mode -= 32 ;

                        overrideStatus = FloorStatus.OverrideOn;
                    }
                    else if ((mode - 16) >= 0)
                    {
                        mode -= 16;

                        overrideStatus = FloorStatus.OverrideAutoResume;
                    }

                    await realtimeReporter.FloorStatus(session, relayIndex, overrideStatus, (FloorTimeZoneMode)mode);
                }

                content++;
            }
        }

        /// <summary>
        /// The panel's reported clock becomes a notification: the event processor builds it from
        /// the site, the panel record and the parsed panel time, and the notification manager sends
        /// it. A missing panel record forces a logout instead.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.WhatsYourTime_Ack)]
        private async Task HandleWhatsYourTime_Ack(IPanelSession session, IPanelHeader header)
        {
            var doorPanel = await dataManager.FindPanelByMac(session, session.MacAddress, true, false, false);

            if (doorPanel == null)
            {
                HandleUnableToLocatePanel(session);
                return;
            }

            var site = await dataManager.FindSite(session, doorPanel.SiteId);

            var command = WhatsYourTimePanelCommand.PopulateFieldsFromData(header.Content);
            await notificationManager.SendNotifications(session, doorPanel, (Notification)await eventProcessor.HandleCustomPanelTimeRequestedEvent(site, doorPanel, command.PanelsTime));
        }

        /// <summary>
        /// Acts only when session.FirmwareCurrent is set. When the table manager has version info
        /// that differs from the panel's reported version, tables are pushed in an order chosen by
        /// exact PanelModel.Name match, and every unmatched name gets the door-panel order. Equal
        /// versions, or no version info, send nothing.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.WhatsYourTableVersions_Ack)]
        private async Task HandleWhatsYourTableVersions_Ack(IPanelSession session, IPanelHeader header)
        {
            if (session.FirmwareCurrent)
            {
                var command = WhatsYourTableVersionsCommand.PopulateFieldsFromData(session, header.Content);

                // if we dont have versions, they'll be updated in the response event
                var currentTableInfo = await byteTableManager.GetVersionInfo(session);
                if (currentTableInfo != null && command.VersionNumber != currentTableInfo.VersionNumber)
                {
                    log.InfoFormat("Panel {0} connected and reported table versions of {1} which are out of date. Updating tables to version {2}", session.MacAddress, command.VersionNumber, currentTableInfo.VersionNumber);

                    if (session.PanelModel.Name == "VAX-ELV-STR")
                        await tableUpdateManager.SendUpdateRequestToPanel(session, TableUpdateHelper.GetElevatorPanelTablesToUpdateInOrder(), currentTableInfo.VersionNumber);
                    else if (session.PanelModel.Name == "VAX-IO-STR")
                        await tableUpdateManager.SendUpdateRequestToPanel(session, TableUpdateHelper.GetIOPanelTablesToUpdateInOrder(), currentTableInfo.VersionNumber);
                    else
                        await tableUpdateManager.SendUpdateRequestToPanel(session, TableUpdateHelper.GetDoorPanelTablesToUpdateInOrder(), currentTableInfo.VersionNumber);
                }
            }
        }

        [HandlesCommandOfType(PanelPacketType.WhatsYourID_Ack)]
        private Task HandleWhatsYourID_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.WhatsYourDoorSecurityLevels_Ack)]
        private Task HandleWhatsYourDoorSecurityLevels_Ack(IPanelSession session, IPanelHeader header)
        {
            var response = WhatsYourDoorSecurityLevelsPanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask(); ;
        }

        [HandlesCommandOfType(PanelPacketType.WhatsYourBootloaderVersion_Ack)]
        private Task HandleWhatsYourBootloaderVersion_Ack(IPanelSession session, IPanelHeader header)
        {
            var response = WhatsYourBootLoaderVersionPanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask(); ;
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserTzTable_Nack)]
        private Task HandleUpdateFlashUserTzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            UpdateFlashUserTZPanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask(); ;
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserTzTable_Ack)]
        private Task HandleUpdateFlashUserTzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            UpdateFlashUserTZPanelCommand.PopulateFieldsFromData(header.Content);
            return TaskHelper.CompletedTask(); ;
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserTable_Nack)]
        private Task HandleUpdateFlashUserTable_Nack(IPanelSession session, IPanelHeader header)
        {
            UpdateFlashUserPanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask(); ;
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserTable_Ack)]
        private Task HandleUpdateFlashUserTable_Ack(IPanelSession session, IPanelHeader header)
        {
            var request = UpdateFlashUserPanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask(); ;
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserNameTable_Nack)]
        private Task HandleUpdateFlashUserNameTable_Nack(IPanelSession session, IPanelHeader header)
        {
            UpdateFlashUserNamePanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserNameTable_Ack)]
        private Task HandleUpdateFlashUserNameTable_Ack(IPanelSession session, IPanelHeader header)
        {
            var request = UpdateFlashUserNamePanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserHtzTable_Nack)]
        private Task HandleUpdateFlashUserHtzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            UpdateFlashTableUserHTZPanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask(); ;
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserHtzTable_Ack)]
        private Task HandleUpdateFlashUserHtzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            var request = UpdateFlashTableUserHTZPanelCommand.PopulateFieldsFromData(header.Content);

            return TaskHelper.CompletedTask(); ;
        }

        /// <summary>
        /// Generic command acknowledgments and rejections complete without reading content.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Command1_Ack)]
        private Task HandleCommand1_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.Command1_Nack)]
        private Task HandleCommand1_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.Command2_Ack)]
        private Task HandleCommand2_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.Command2_Nack)]
        private Task HandleCommand2_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.Error2_Ack)]
        private Task HandleError2_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack)]
        private Task HandleUpdateFlashDeviceCfgBundleTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack)]
        private Task HandleUpdateFlashDeviceCfgBundleTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashFloorTzTable_Ack)]
        private Task HandleUpdateFlashFloorTzTable_Ackk(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashFloorTzTable_Nack)]
        private Task HandleUpdateFlashFloorTzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDeviceHgTable_Ack)]
        private Task HandleUpdateFlashDeviceHgTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDeviceHgTable_Nack)]
        private Task HandleUpdateFlashDeviceHgTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashFloorHtzTable_Ack)]
        private Task HandleUpdateFlashFloorHtzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashFloorHtzTable_Nack)]
        private Task HandleUpdateFlashFloorHtzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashOutputHtzTable_Ack)]
        private Task HandleUpdateFlashOutputHtzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashInputHtzTable_Ack)]
        private Task HandleUpdateFlashInputHtzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashOutputHtzTable_Nack)]
        private Task HandleUpdateFlashOutputHtzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashInputHtzTable_Nack)]
        private Task HandleUpdateFlashInputHtzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashElevatorOtzTable_Ack)]
        private Task HandleUpdateFlashElevatorOtzTable_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashElevatorOtzTable_Nack)]
        private Task HandleUpdateFlashElevatorOtzTable_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// APB command replies and APB info changes are accepted with no server action; positions
        /// are pushed only from the login and table-version paths.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ApbCommand_Ack)]
        private Task HandleApbCommand_Ack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.ApbCommand_Nack)]
        private Task HandleApbCommand_Nack(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        [HandlesCommandOfType(PanelPacketType.ChangedApbInfo)]
        private Task HandleChangedApbInfo(IPanelSession session, IPanelHeader header)
        {
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Turns a batch of panel events into notifications, sends them in one call, and only then
        /// acknowledges with EventAcknowledge. Any exception in lookup, parsing, conversion or
        /// sending reaches the outer catch, which logs it, so the panel gets no acknowledgment for
        /// that batch. A payload with null Events is also never acknowledged.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Event)]
        private async Task HandleEvent(IPanelSession session, IPanelHeader header)
        {
            try
            {
                var doorPanel = await dataManager.FindPanelByMac(session, session.MacAddress, true, false, false);
                if (doorPanel == null)
                {
                    HandleUnableToLocatePanel(session);
                    return;
                }

                // Parsed with the panel record, which the parser receives alongside the raw
                // content.
                EventPanelCommand response = EventPanelCommand.PopulateFieldsFromData(doorPanel, header.Content);

                if (response.Events != null)
                {
                    List<INotification> notifications = new List<INotification>();

                    foreach (var currentEvent in response.Events)
                    {
                        try
                        {
                            // A single failing event is logged here and rethrown, which abandons
                            // the whole batch; the outer catch then logs it a second time.
                            var newNotification = await eventProcessor.ToNotification(session, currentEvent, session.PanelId);
                            notifications.Add(newNotification);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                            throw;
                        }
                    }

                    await notificationManager.SendNotifications(session, doorPanel, notifications.ToArray());
                    // Sent after SendNotifications completes, so an acknowledged batch has already
                    // been handed to the notification manager.
                    await session.Send(new EventAcknowledgeCommand(session.PanelId));
                }
            }
            catch (Exception exception)
            {
                // Catches everything from the batch, so event failures never propagate to
                // HandleCommand's caller.
                log.Error($"Panel {session.GlobalIdentifier} Error writing notifications", exception);
            }
        }

        #endregion
        
        /// <summary>
        /// Shared by HandleWhatsYourTime_Ack and HandleEvent when the session's MAC has no panel
        /// record. It logs at debug level and sends ForcedLogout with the session's panel id; the
        /// Send task is not awaited, so this method returns before the send completes.
        /// </summary>
        private static void HandleUnableToLocatePanel(IPanelSession session)
        {
            log.DebugFormat("Attempted to Handle Event for Panel {0} but panel record was not found", session.GlobalIdentifier);
            session.Send(new ForcedLogoutCommand(session.PanelId));
        }

        /// <summary>
        /// Static, so every instance shares one logger, named after the IPanelDirector interface
        /// type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(IPanelDirector));
    }
}
