/*
 * Runs the TCP listener that panels connect to, turning each accepted socket into a PanelSession
 * with its own receive and send SocketAsyncEventArgs and a receive loop that splits incoming bytes
 * into PanelHeader packets for the panel director. Requests raised on the comm-server link, such
 * as door, floor, relay and input overrides, crisis levels, table updates and firmware or Aperio
 * requests, become panel commands. Each one goes to the connected session found by tenant and MAC
 * address. Session events for disconnects, completed commands, time-outs and refused commands
 * become log entries, real-time status reports or notifications. The constructor already calls
 * Init, so Start follows construction directly; Stop closes the listener first, which ends the
 * accept loop, and then closes each connected session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using log4net;
using ProtectorNet.AD;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonDataStructures;
using ProtectorNet.Db;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;
using ProtectorNet.Resources;
using ProtectorNet.BiDirectionalLink;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Acts both as the server used by sessions (StartSend, HandleRefusedCommand) and as an
    /// application component, whose Description text comes from the resource table.
    /// </summary>
    public class CommunicationServer : ICommunicationServer, IAppComponent
    {
        /// <summary>
        /// Set true by Start once the listener is bound and listening, and false at the end of Stop
        /// after every connected session has been closed.
        /// </summary>
        public bool IsRunning { get; private set; }
        public TCPServerConfiguration Config { get { return config; } }

        private static readonly ILog log = LogManager.GetLogger( typeof (CommunicationServer) );

        /// <summary>
        /// Sized in the constructor and initialised in Init; CloseClientSocket hands each session's
        /// send and receive args back to it through FreeBuffer.
        /// </summary>
        private BufferManager bufferManager;
        /// <summary>
        /// Holds args for accepts: filled with MaxWaitingTCPClients entries in Init, given entries
        /// back by ProcessAccept and HandleBadAccept, and drained by DisposeAllSaeaObjects.
        /// </summary>
        private SocketAsyncEventArgsPool acceptArgsPool;
        private TCPServerConfiguration config;
        /// <summary>
        /// Created in Start and set to null in Stop; ProcessAccept checks it for null to decide
        /// whether to keep accepting after a failed accept.
        /// </summary>
        private Socket listenSocket;

        public string Description { get { return WardenResource.ComponentCommServer; } }
        /// <summary>
        /// Services resolved from IOC as field initialisers, so they exist before the constructor
        /// body calls Init. Init checks commLink and panelStateManager for null before subscribing;
        /// the other services are used without a check.
        /// </summary>
        private readonly IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>( true );
        private readonly IPanelDirector panelDirector = IOC.R<IPanelDirector>( true );
        private readonly IPanelStateManager panelStateManager = IOC.R<IPanelStateManager>( true );
        private readonly ICommServerLink commLink = IOC.R<ICommServerLink>( true );
        private readonly INotificationManager notificationManager = IOC.R<INotificationManager>( true );
        private readonly IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>( true );
        private readonly IByteTableManager byteTableManager = IOC.R<IByteTableManager>( true );
        private readonly ITableUpdateManager tableUpdateManager = IOC.R<ITableUpdateManager>( true );
        private readonly IADDataManager adDataManager = IOC.R<IADDataManager>( true );
        private readonly IMultiTenantConfigurationManager multiTenantConfigurationManager = IOC.R<IMultiTenantConfigurationManager>( true );


        /// <summary>
        /// Stores the configuration, sizes the shared buffer and accept pool from it, then calls
        /// Init, so a new instance needs only Start to begin serving.
        /// </summary>
        public CommunicationServer( TCPServerConfiguration config )
        {
            this.config = config;

            // Total pool size is MaxTCPClients times MaxSEABufferSize, with 288 passed as the
            // second argument; for example 100 clients with a buffer size of 288 give 28,800
            // bytes.
            bufferManager = new BufferManager( config.MaxTCPClients*config.MaxSEABufferSize, 288 );
            acceptArgsPool = new SocketAsyncEventArgsPool( config.MaxWaitingTCPClients );
            Init();
        }

        /// <summary>
        /// Prefills the accept pool and wires the link and disconnect handlers. The constructor
        /// already calls it, so a second call would push another set of pool entries and subscribe
        /// each handler twice.
        /// </summary>
        public void Init()
        {
            // Allocates the pool space before any args are created or freed against it.
            bufferManager.InitBuffer();

            // One accept args per allowed waiting client, matching the listen backlog set in
            // Start.
            for (int i = 0; i < config.MaxWaitingTCPClients; i++)
            {
                acceptArgsPool.Push( CreateNewSEAForAccept() );
            }

            // Each link event maps to one CommLink_ handler below, which looks up the connected
            // session by tenant and MAC address and sends commands to it.
            if ( commLink != null )
            {
                commLink.ConnectedPanelStatus += CommLink_ConnectedPanelStatus;
                commLink.DisconnectPanel += CommLink_DisconnectPanel;
                commLink.DoorCrisisMode += CommLink_DoorCrisisMode;
                commLink.GetAperioFirmwareVersion += CommLink_GetAperioFirmwareVersion;
                commLink.GetPanelTime += CommLink_GetPanelTime;
                commLink.OverrideDoors += CommLink_OverrideDoors;
                commLink.OverrideFloors += CommLink_OverrideFloors;
                commLink.OverrideRelays += CommLink_OverrideRelays;
                commLink.OverrideInputs += CommLink_OverrideInputs;
                commLink.PanelFirmwareUpdateMode += CommLink_PanelFirmwareUpdateMode;
                commLink.PulseDoors += CommLink_PulseDoors;
                commLink.ResetAperioDevice += CommLink_ResetAperioDevice;
                commLink.ResumeDoors += CommLink_ResumeDoors;
                commLink.ResumeFloors += CommLink_ResumeFloors;
                commLink.UpdatePanel += CommLink_UpdatePanel;
                commLink.ResetAllABP += CommLink_ResetAllABP;
            }

            if ( panelStateManager != null )
                panelStateManager.Disconnected += panelStateManager_Disconnected;
        }

        /// <summary>
        /// Handles a session leaving the state manager. For InvalidDataReceived, ServerShuttingDown
        /// and UnknownError it does nothing; for any other reason it reports the disconnect in real
        /// time. Then, if the panel still exists in the database, it fires the Disconnected linking
        /// trigger and sends a disconnected notification built from the panel's site and the
        /// reason.
        /// </summary>
        private async void panelStateManager_Disconnected( object sender, PanelDisconnectedEventArgs e )
        {
            var session = sender as PanelSession;
            if ( !new[] {PanelDisconnectionReason.InvalidDataReceived, PanelDisconnectionReason.ServerShuttingDown, PanelDisconnectionReason.UnknownError}.Contains( e.DisconnectionReason ) )
            {
                await realtimeReporter.PanelDisconnected( session );

                try
                {
                    log.InfoFormat( "Panel {0} has disconnected due to {1}", session.GlobalIdentifier, e.DisconnectionReason );
                    // PanelId is cast to int for the database lookup; a panel missing from the
                    // database ends the handler after the log entry, with no trigger or
                    // notification.
                    var panel = await panelDataManager.FindPanel( session, (int)e.PanelId );
                    if ( panel != null )
                    {
                        var site = await panelDataManager.FindSite( session, panel.SiteId );
                        await IOC.R<ILinkingManager>( true ).TriggerPanel( session, PanelTriggers.Disconnected, null );

                        await notificationManager.SendNotifications( session, panel, NotificationFactory.CommServerNotifications.CreatePanelDisconnectedNotification( site, panel, e.DisconnectionReason ) );
                    }
                }
                catch ( Exception ex )
                {
                    // Failures in lookup, trigger or notification are logged with the panel and
                    // reason and not rethrown, since this async void handler has no caller
                    // awaiting it.
                    log.Error( String.Format( "Panel {0} has disconnected due to {1} But notification Failed", session.GlobalIdentifier, e.DisconnectionReason ), ex );
                }
            }
        }

        /// <summary>
        /// Reacts to a session's CommandCompleted event once the panel is found in the database by
        /// the session's PanelId. Table uploads report a table-sent status that names the table,
        /// and HeresYourNewTableVersions reports the update as complete. The erase, report-mode and
        /// stop-changes commands send a completion notification. Any other command type only
        /// produces the debug log entry.
        /// </summary>
        private async void Panel_CommandCompleted( object sender, CommandCompletedEventArgs e )
        {
            var session = sender as PanelSession;
            log.DebugFormat( "Panel {0} Completed Command of type {1} was completed at {2}", e.Panel.GlobalIdentifier, e.CommandType, e.CompletedOn.ToLocalTime() );
            // The database lookup uses the session cast from sender, while the log entry and the
            // status reports read from e.Panel.
            var panelFromDb = await panelDataManager.FindPanel( session, (int)session.PanelId );
            if ( panelFromDb != null )
            {
                var site = await panelDataManager.FindSite( session, panelFromDb.SiteId );
                switch ( e.CommandType )
                {
                    case ServerPacketType.UpdateFlashUserTable:
                    case ServerPacketType.UpdateFlashUserNameTable:
                    case ServerPacketType.UpdateFlashUserTzTable:
                    case ServerPacketType.UpdateFlashUserHgTable:
                    case ServerPacketType.UpdateFlashUserHtzTable:
                    case ServerPacketType.UpdateFlashDoorCfgTable:
                    case ServerPacketType.UpdateFlashDoorTzTable:
                    case ServerPacketType.UpdateFlashDoorHgTable:
                    case ServerPacketType.UpdateFlashDoorHtzTable:
                    case ServerPacketType.UpdateFlashDoorOtzTable:
                    case ServerPacketType.UpdateFlashReaderCfgTable:
                    case ServerPacketType.UpdateFlashIOCfgTable:
                    case ServerPacketType.UpdateFlashPanelCfgTable:
                        // The MAC address is upper-cased before reporting, and false is passed as
                        // the last argument, as in the completion report below; the failure
                        // reports in CommLink_UpdatePanel pass true.
                        await realtimeReporter.TableUpdateStatus( session, e.Panel.CustomerId, e.Panel.PartitionId, e.Panel.MacAddress.ToUpper(), String.Format( TableUpdateMessages.TableUpdateProcess_Comm_TableSent, GetTableDescriptionFromCommand( e.CommandType ) ), false );
                        break;
                    case ServerPacketType.HeresYourNewTableVersions:
                        await realtimeReporter.TableUpdateStatus( session, e.Panel.CustomerId, e.Panel.PartitionId, e.Panel.MacAddress.ToUpper(), TableUpdateMessages.TableUpdateProcess_Comm_UpdateComplete, false );
                        break;

                    case ServerPacketType.ForcedFlashBankErase:
                    case ServerPacketType.ForcedFlashChipErase:
                    case ServerPacketType.ForcedFlash2EventErase:
                    case ServerPacketType.ChangeEventReportMode:
                    case ServerPacketType.StopSendingMeAllChanges:
                        // Here the event's panel, not the session cast from sender, is passed as
                        // the first argument.
                        await notificationManager.SendNotifications( e.Panel,
                                                      panelFromDb,
                                                      NotificationFactory.CommServerNotifications.CreatePanelCommandCompletedNotification( site, panelFromDb, e.CommandType ) );

                        break;
                }
            }
        }

        /// <summary>
        /// Maps a table-upload command to the readable name used in status messages; any command
        /// not listed, for example HeresYourNewTableVersions, yields "Unknown Table".
        /// </summary>
        private string GetTableDescriptionFromCommand( ServerPacketType commandType )
        {
            string desc = "Unknown Table";
            switch ( commandType )
            {
                case ServerPacketType.UpdateFlashDoorCfgTable:
                    desc = "Door Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorHgTable:
                    desc = "Door Holiday Group Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorHtzTable:
                    desc = "Door Holiday Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorOtzTable:
                    desc = "Door One Time Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorTzTable:
                    desc = "Door Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashIOCfgTable:
                    desc = "IO Configuraiton Table";
                    break;
                case ServerPacketType.UpdateFlashPanelCfgTable:
                    desc = "Panel Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashReaderCfgTable:
                    desc = "Reader Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserHgTable:
                    desc = "User Holiday Group Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserHtzTable:
                    desc = "User Holiday Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserNameTable:
                    desc = "User Name Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserTable:
                    desc = "User Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserTzTable:
                    desc = "User Time Zone Table";
                    break;
                case ServerPacketType.UpdateFlashDeviceCfgBundleTable:
                    desc = "Elevator Table";
                    break;
            }
            return desc;
        }

        /// <summary>
        /// Binds to every IPv4 address on the configured port with a backlog of
        /// MaxWaitingTCPClients, subscribes to AD user disabling and starts the accept loop. The
        /// returned task ends once the first accept has been posted or, if it completed at once,
        /// processed.
        /// </summary>
        public async Task Start()
        {
            //Create socket for listener and start listening
            listenSocket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
            // Linger disabled with zero time lets Close return at once instead of blocking on
            // unsent data.
            listenSocket.LingerState = new LingerOption( false, 0 );
            listenSocket.Bind( new IPEndPoint( IPAddress.Any, config.PortToListenOn ) );
            listenSocket.Listen( config.MaxWaitingTCPClients );
            // Subscribed here rather than in Init and removed in Stop, so disabled users are only
            // pushed to panels while the server runs.
            adDataManager.UserDisabled += adDataManager_UserDisabled;
            IsRunning = true;
            await StartAccept();
        }

        private async void adDataManager_UserDisabled( object sender, UserDisabledEventArgs e )
        {
            // The cards are of the main database, which the AD manager syncs, so each connected
            // panel of its tenant (the empty id) receives one disable command per card. Site code
            // is cut to 16 bits and card number to 32 bits.
            var panels = await panelStateManager.Connected( new MultiTenantConfigurationItem().AsTenantConfig() );
            foreach ( var panel in panels )
            {
                foreach ( var card in e.ToDisable )
                {
                    // Each send is awaited before the next, so with 3 connected panels and 2 cards
                    // six commands go out in turn, panel by panel.
                    await panel.Send( new UserDisableCommand( panel.PanelId, (ushort)card.SiteCode, (uint)card.CardNumber ) );
                }
            }
        }


        /// <summary>
        /// Stops accepting, then closes every connected session. The listener is shut and its field
        /// cleared first, so an accept that fails because the listener closed ends the accept loop
        /// in ProcessAccept instead of posting another.
        /// </summary>
        public async Task Stop()
        {
            //Stop listening socket
            try
            {
                // Any exception from shutting down or closing the listener is ignored; the finally
                // block still clears the field.
                listenSocket.Shutdown( SocketShutdown.Both );
                listenSocket.Close();
            }
            catch ( Exception ex ) { }
            finally
            {
                listenSocket = null;
            }
            //Close connections with all other sockets
            var panels = await panelStateManager.AllConnected();
            foreach ( var session in panels )
            {
                await CloseClientSocket( session.ReceiveArgs, PanelDisconnectionReason.ServerShuttingDown );
            }
            IsRunning = false;
            adDataManager.UserDisabled -= adDataManager_UserDisabled;
        }

        /// <summary>
        /// Resets anti-passback location for all users; only a connected APERIO4 or TDM panel with
        /// a known model gets the command.
        /// </summary>
        private async void CommLink_ResetAllABP( object sender, TargetPanelByEventArgs e )
        {
            var panel = await panelStateManager.FindPanel( e.Tenant, e.MacAddress );
            if ( panel != null && panel.PanelModel != null )
            {
                if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO4 || panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM )
                {
                    await panel.Send( new APBResetAllUsersLocationCommand( panel.PanelId ) );
                }
            }
        }

        /// <summary>
        /// Starts a table update. A connected panel with current firmware gets the ordered table
        /// list for its type (elevator, IO, or door for every other type), tagged with the
        /// requested version number. A connected panel with out-of-date firmware gets a failure
        /// status instead. A panel that is not connected is looked up in the database and reported
        /// offline, and if it is not there either, nothing is reported.
        /// </summary>
        private async void CommLink_UpdatePanel( object sender, UpdatePanelEventArgs e )
        {
            var panel = await panelStateManager.FindPanel( e.Tenant, e.MacAddress );
            if ( panel != null )
            {
                if ( panel.FirmwareCurrent )
                {
                    if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64 )
                    {
                        await tableUpdateManager.SendUpdateRequestToPanel( panel, TableUpdateHelper.GetElevatorPanelTablesToUpdateInOrder(), e.Version.VersionNumber );
                    }
                    else if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 )
                    {
                        await tableUpdateManager.SendUpdateRequestToPanel( panel, TableUpdateHelper.GetIOPanelTablesToUpdateInOrder(), e.Version.VersionNumber );
                    }
                    else
                    {
                        await tableUpdateManager.SendUpdateRequestToPanel( panel, TableUpdateHelper.GetDoorPanelTablesToUpdateInOrder(), e.Version.VersionNumber );

                    }
                }
                else
                {
                    await realtimeReporter.TableUpdateStatus( e.Tenant, e.CustomerId, panel.PartitionId, e.MacAddress, TableUpdateMessages.TableUpdateProcess_Comm_SendFailedPanelOutOfDate, true );
                }
            }
            else
            {
                var panelFromDb = await panelDataManager.FindPanelByMac( e.Tenant, e.MacAddress, true, false, false );
                if ( panelFromDb != null )
                {
                    await realtimeReporter.TableUpdateStatus( e.Tenant, e.CustomerId, panelFromDb.PartitionId, e.MacAddress, TableUpdateMessages.TableUpdateProcess_Comm_SendFailedPanelOffline, true );
                }
            }
        }

        /// <summary>
        /// Resumes floors per panel. Floor numbers are sorted and grouped into runs of consecutive
        /// numbers. Each run becomes one ResumeFloorCommand carrying its zero-based start, one less
        /// than the run's lowest floor, and the run length.
        /// </summary>
        private async void CommLink_ResumeFloors( object sender, FloorsSelectionEventArgs e )
        {
            foreach ( var panelMac in e.FloorRelayIndexByPanelMac )
            {
                var panel = await panelStateManager.FindPanel( e.Tenant, panelMac.Key );
                if ( panel != null )
                {
                    if ( panelMac.Value == null || panelMac.Value.Count == 0 ) return;
                    // Holds the previous floor number; -1 marks that no floor has been taken yet.
                    int lastTopDeckIndex = -1;
                    var floorIndex = new List<int>();
                    foreach ( var floor in panelMac.Value.OrderBy( a => a ) )
                    {
                        if ( lastTopDeckIndex == -1 )
                        {
                            lastTopDeckIndex = floor;
                            floorIndex.Add( floor - 1 );
                        }
                        else
                        {
                            // A gap ends the current run: for floors 3, 4, 5, 8 and 9, the run 3
                            // to 5 is sent here as start 2, count 3, and a new run begins with
                            // index 7.
                            if ( lastTopDeckIndex + 1 != floor )
                            {
                                var command = new ResumeFloorCommand( panel.PanelId, floorIndex.Min(), floorIndex.Count );
                                log.DebugFormat( "Sending Resume Floor Command to panel {2}, Floor Start Index of {0}, Floor Count of {1}", floorIndex.Min(), floorIndex.Count, panel.MacAddress );
                                await panel.Send( command );
                                floorIndex = new List<int>();
                            }
                            floorIndex.Add( floor - 1 );
                            lastTopDeckIndex = floor;
                        }
                    }
                    // Sends the final run, which the loop never flushes; in the example above this
                    // is start 7, count 2.
                    if ( floorIndex.Count > 0 )
                    {
                        var command = new ResumeFloorCommand( panel.PanelId, floorIndex.Min(), floorIndex.Count );
                        log.DebugFormat( "Sending Resume Floor Command to panel {2}, Floor Start Index of {0}, Floor Count of {1}", floorIndex.Min(), floorIndex.Count, panel.MacAddress );
                        await panel.Send( command );
                    }
                }
            }
        }

        /// <summary>
        /// Resumes doors on connected APERIO4 or TDM panels only. New-format panels get one resume
        /// command listing every door. Older panels get one two-argument OverrideODMDoorCommand per
        /// door, the same form the crisis handler uses for level 0.
        /// </summary>
        private async void CommLink_ResumeDoors( object sender, DoorsSelectionEventArgs e )
        {
            foreach ( var panelMac in e.DoorIdByPanelMac )
            {
                var panel = await panelStateManager.FindPanel( e.Tenant, panelMac.Key );

                if ( panel != null && panel.PanelModel != null )
                {
                    if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO4 || panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM )
                    {
                        if ( panel.IsNewFormat )
                        {
                            await panel.Send( OverrideDoorCommand.CreateResumeCommand( panel, panelMac.Value.ToArray() ) );
                        }
                        else
                        {
                            foreach ( var doorIndex in panelMac.Value )
                            {
                                var command = new OverrideODMDoorCommand( panel.PanelId, doorIndex );
                                await panel.Send( command );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets one Aperio device by door index; only APERIO2, APERIO4 and APERIO8 panels receive
        /// the command.
        /// </summary>
        private async void CommLink_ResetAperioDevice( object sender, DoorSelectionEventArgs e )
        {
            var panel = await panelStateManager.FindPanel( e.Tenant, e.MacAddress );
            if ( panel != null && panel.PanelModel != null )
            {
                if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO2 || panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO4 || panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO8 )
                {
                    await panel.Send( new AperioCommand( panel.PanelId, AperioCommand.AperioCommandType.Reset, e.DoorIndex ) );
                }
            }
        }

        /// <summary>
        /// Pulses doors by sending one OpenDoorCommand per door index, each awaited in turn, to
        /// connected APERIO4 or TDM panels.
        /// </summary>
        private async void CommLink_PulseDoors( object sender, DoorsSelectionEventArgs e )
        {
            foreach ( var panelMac in e.DoorIdByPanelMac )
            {
                var panel = await panelStateManager.FindPanel( e.Tenant, panelMac.Key );
                if ( panel != null && panel.PanelModel != null )
                {
                    if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO4 || panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM )
                    {
                        foreach ( var doorIndex in panelMac.Value )
                        {
                            var command = new OpenDoorCommand( panel.PanelId, doorIndex );
                            await panel.Send( command );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts a panel into firmware update mode; there is no device-type check, so any connected
        /// panel found by tenant and MAC receives it.
        /// </summary>
        private async void CommLink_PanelFirmwareUpdateMode( object sender, TargetPanelByEventArgs e )
        {
            var panel = await panelStateManager.FindPanel( e.Tenant, e.MacAddress );
            if ( panel != null )
            {
                await panel.Send( new UpdateFirmwareCommand( panel.PanelId ) );
            }
        }

        /// <summary>
        /// Overrides relays with a single ChainedSend per panel, built by
        /// CommandHelper.OverrideOutput from the override type and all relay indexes for that
        /// panel; panels that are not connected are skipped.
        /// </summary>
        private async void CommLink_OverrideRelays( object sender, OverrideRelaysEventArgs e )
        {
            foreach ( var panelMac in e.RelaysByPanelMac )
            {
                var panel = await panelStateManager.FindPanel( e.Tenant, panelMac.Key );
                if ( panel != null )
                {
                    await panel.ChainedSend( CommandHelper.OverrideOutput( panel, e.OverrideType, panelMac.Value.ToArray() ) );
                }
            }
        }

        /// <summary>
        /// Overrides inputs with one command per input, only on IO64 or ELEVATOR64 panels. The type
        /// check sits inside the loop, so other panel types receive nothing.
        /// </summary>
        private async void CommLink_OverrideInputs( object sender, OverrideInputsEventArgs e )
        {
            foreach ( var panelMac in e.InputsByPanelMac )
            {
                var panel = await panelStateManager.FindPanel( e.Tenant, panelMac.Key );
                if ( panel != null )
                {
                    foreach ( var inputIndex in panelMac.Value )
                    {
                        if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 || panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64 )
                        {
                            // The index is cast to byte, so values above 255 keep only their low 8
                            // bits; for example 257 becomes 1.
                            var command = new OverrideIOInputCommand( panel, e.OverrideType, (byte)inputIndex );
                            await panel.Send( command );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overrides floors using the same run grouping as CommLink_ResumeFloors. Each run becomes
        /// an OverrideFloorCommand that also carries the time-zone mode, whether the override type
        /// is Schedule, and the minutes value.
        /// </summary>
        private async void CommLink_OverrideFloors( object sender, OverrideFloorsEventArgs e )
        {
            foreach ( var panelMac in e.FloorsByPanelMac )
            {
                var panel = await panelStateManager.FindPanel( e.Tenant, panelMac.Key );
                if ( panel != null )
                {
                    if ( panelMac.Value == null || panelMac.Value.Count == 0 ) return;
                    int lastTopDeckIndex = -1;
                    var floorIndex = new List<int>();
                    foreach ( var floor in panelMac.Value.OrderBy( a => a ) )
                    {
                        if ( lastTopDeckIndex == -1 )
                        {
                            lastTopDeckIndex = floor;
                            floorIndex.Add( floor - 1 );
                        }
                        else
                        {
                            if ( lastTopDeckIndex + 1 != floor )
                            {
                                // Minutes is read through Value, so this path expects the event to
                                // carry a minutes value for every override type.
                                var command = new OverrideFloorCommand( panel.PanelId,
                                                                        floorIndex.Min(),
                                                                        floorIndex.Count,
                                                                        e.TimeZoneMode,
                                                                        (e.OverrideType == OverrideTypes.Schedule),
                                                                       (e.Minutes.Value) );
                                log.DebugFormat( "Sending Override Floor Command to panel {4}, Floor Start Index of {0}, Floor Count of {1}, Time Zone Mode {2} and Override Type {3}", floorIndex.Min(), floorIndex.Count, e.TimeZoneMode, e.OverrideType == OverrideTypes.Schedule, panel.MacAddress );
                                await panel.Send( command );
                                floorIndex = new List<int>();
                            }
                            floorIndex.Add( floor - 1 );
                            lastTopDeckIndex = floor;
                        }
                    }
                    // Flushes the final run; for floors 1 and 2 alone no gap occurs, so this is
                    // the only command sent, start 0, count 2.
                    if ( floorIndex.Count > 0 )
                    {
                        var command = new OverrideFloorCommand( panel.PanelId,
                                                                floorIndex.Min(),
                                                                floorIndex.Count,
                                                                e.TimeZoneMode,
                                                                (e.OverrideType == OverrideTypes.Schedule),
                                                                (e.Minutes.Value) );
                        log.DebugFormat( "Sending Override Floor Command to panel {4}, Floor Start Index of {0}, Floor Count of {1}, Time Zone Mode {2} and Override Type {3}", floorIndex.Min(), floorIndex.Count, e.TimeZoneMode, e.OverrideType == OverrideTypes.Schedule, panel.MacAddress );

                        await panel.Send( command );
                    }
                }
            }
        }

        /// <summary>
        /// Overrides doors on connected APERIO4 or TDM panels. New-format panels get one command
        /// per panel, with the factory picked by override type: Resume maps to the endless
        /// override, Schedule to auto-resume and Time to a timed override, while any other type
        /// sends nothing. Older panels get one OverrideODMDoorCommand per door, whose last argument
        /// is false for Resume and true for every other type.
        /// </summary>
        private async void CommLink_OverrideDoors( object sender, OverrideDoorsEventArgs e )
        {
            foreach ( var panelMac in e.DoorsByPanelMac )
            {
                var panel = await panelStateManager.FindPanel( e.Tenant, panelMac.Key );
                if ( panel != null && panel.PanelModel != null )
                {
                    if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO4 || panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM )
                    {
                        if ( panel.IsNewFormat )
                        {
                            switch ( e.OverrideType )
                            {
                                case OverrideTypes.Resume:
                                    await panel.Send( OverrideDoorCommand.CreateEndlessOverrideCommand( panel, e.TimeZoneMode, panelMac.Value.ToArray() ) );
                                    break;
                                case OverrideTypes.Schedule:
                                    await panel.Send( OverrideDoorCommand.CreateAutoResumeOverrideCommand( panel, e.TimeZoneMode, panelMac.Value.ToArray() ) );
                                    break;
                                case OverrideTypes.Time:
                                    // A Time override needs minutes; without them the handler
                                    // returns here without sending.
                                    if ( e.Minutes == null ) return;
                                    await panel.Send( OverrideDoorCommand.CreateTimedOverrideCommand( panel, e.TimeZoneMode, e.Minutes.Value, panelMac.Value.ToArray() ) );
                                    break;
                            }
                        }
                        else
                        {
                            foreach ( var doorIndex in panelMac.Value )
                            {
                                var command = new OverrideODMDoorCommand( panel.PanelId, doorIndex, e.TimeZoneMode, e.OverrideType == OverrideTypes.Resume ? false : true );
                                await panel.Send( command );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks a connected panel for its clock; panels that are not connected are ignored.
        /// </summary>
        private async void CommLink_GetPanelTime( object sender, TargetPanelByEventArgs e )
        {
            var panel = await panelStateManager.FindPanel( e.Tenant, e.MacAddress );
            if ( panel != null )
            {
                await panel.Send( new WhatsYourTimeCommand( panel.PanelId ) );
            }
        }

        /// <summary>
        /// Requests the Aperio firmware version for one door index; unlike the reset handler,
        /// neither device type nor model is checked.
        /// </summary>
        private async void CommLink_GetAperioFirmwareVersion( object sender, DoorSelectionEventArgs e )
        {
            var panel = await panelStateManager.FindPanel( e.Tenant, e.MacAddress );
            if ( panel != null )
            {
                await panel.Send( new AperioCommand( panel.PanelId, AperioCommand.AperioCommandType.FirmwareVersion, e.DoorIndex ) );
            }
        }

        /// <summary>
        /// Applies a crisis level to doors on connected APERIO4 or TDM panels in two steps: first
        /// it sends the eight-slot security level table, then it overrides or resumes the same
        /// doors.
        /// </summary>
        private async void CommLink_DoorCrisisMode( object sender, DoorsCrisisLevelEventArgs e )
        {
            foreach ( var panelMac in e.DoorsByPanel.Keys )
            {
                var panel = await panelStateManager.FindPanel( e.Tenant, panelMac );
                if ( panel != null && panel.PanelModel != null )
                {
                    if ( panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO4 || panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM )
                    {
                        // Slots start at 255 and only the doors listed for this panel get the
                        // crisis level; door indexes of 8 or more are skipped. For doors 0 and 3
                        // at level 2, the table sent is 2, 255, 255, 2, 255, 255, 255, 255.
                        uint[] levels = new uint[8] { 255, 255, 255, 255, 255, 255, 255, 255 };
                        foreach ( var door in e.DoorsByPanel[panelMac] )
                        {
                            if ( levels.Length > door )
                            {
                                levels[door] = (uint)e.CrisisLevel.Level;
                            }
                        }
                        await panel.Send( new HeresYourNewDoorSecurityLevelsCommand( panel.PanelId, levels ) );
                        if ( panel.IsNewFormat )
                        {
                            // A level above zero holds the doors without end in the level's
                            // DoorState; level 0 resumes them.
                            if ( e.CrisisLevel.Level > 0 )
                            {
                                await panel.Send( OverrideDoorCommand.CreateEndlessOverrideCommand( panel, e.CrisisLevel.DoorState, e.DoorsByPanel[panelMac].ToArray() ) );
                            }
                            else
                            {
                                await panel.Send( OverrideDoorCommand.CreateResumeCommand( panel, e.DoorsByPanel[panelMac].ToArray() ) );
                            }
                        }
                        else
                        {
                            // Older panels get one command per door: the four-argument override
                            // with false as its last argument, or the two-argument resume form for
                            // level 0.
                            foreach ( var doorIndex in e.DoorsByPanel[panelMac] )
                            {
                                if ( e.CrisisLevel.Level > 0 )
                                {
                                    await panel.Send( new OverrideODMDoorCommand( panel.PanelId, doorIndex, e.CrisisLevel.DoorState, false ) );
                                }
                                else
                                {
                                    await panel.Send( new OverrideODMDoorCommand( panel.PanelId, doorIndex ) );
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forces a connected panel to log out; panels that are not connected are ignored.
        /// </summary>
        private async void CommLink_DisconnectPanel( object sender, TargetPanelByEventArgs e )
        {
            var panel = await panelStateManager.FindPanel( e.Tenant, e.MacAddress );
            if ( panel != null )
            {
                await panel.Send( new ForcedLogoutCommand( panel.PanelId, 1 ) );
            }
        }

        private void CommLink_ConnectedPanelStatus( object sender, TargetCustomerOrPartitionEventArgs e ) { }

        /// <summary>
        /// Called for a command the panel refused. If the panel exists in the database, logs the
        /// command's short type name and the reason, then sends a refused-command notification that
        /// identifies the command by casting its CommandIdentifier to ServerPacketType.
        /// </summary>
        internal async Task HandleRefusedCommand( IPanelSession session, ICommand command, CommandDeniedReason reason )
        {
            var panelRecord = await panelDataManager.FindPanel( session, (int)session.PanelId );
            if ( panelRecord != null )
            {
                var site = await panelDataManager.FindSite( session, panelRecord.SiteId );
                // The type name keeps only its last dotted segment, so a namespaced name ending in
                // OpenDoorCommand is logged as OpenDoorCommand.
                log.ErrorFormat( "Handling Refused Command from Panel {0}:{1} of type {2} for {3}. Sending Notification",
                                 session.PanelId,
                                 panelRecord.Name,
                                 command.GetType().ToString().Split( '.' ).Last(),
                                 reason );

                await notificationManager.SendNotifications( session, panelRecord, NotificationFactory.CommServerNotifications.CreatePanelCommandRefusedNotification( site, panelRecord, (ServerPacketType)command.CommandIdentifier, reason ) );
            }
        }

        /// <summary>
        /// Raised by a session's activity timeout; closes the session through its receive args with
        /// reason TimedOut.
        /// </summary>
        private async void Panel_TimedOut( object sender, EventArgs e )
        {
            var session = sender as PanelSession;
            log.InfoFormat( "Panel {0} has timed out", session.GlobalIdentifier );

            await CloseClientSocket( session.ReceiveArgs, PanelDisconnectionReason.TimedOut );
        }

        /// <summary>
        /// Posts one asynchronous accept with newly created args. AcceptAsync returning false means
        /// it finished at once and Completed will not be raised, so ProcessAccept is called
        /// directly; otherwise AcceptEventArgs_Completed calls it later.
        /// </summary>
        private async Task StartAccept()
        {
            var acceptEventArg = CreateNewSEAForAccept();
            // AcceptSocket must be null so that AcceptAsync creates the socket for the new
            // connection.
            acceptEventArg.AcceptSocket = null;
            bool willRaiseEvent = listenSocket.AcceptAsync( acceptEventArg );
            if ( !willRaiseEvent )
            {
                await ProcessAccept( acceptEventArg );
            }
        }

        /// <summary>
        /// Handles one accept result and then posts the next accept, unless the listener is gone,
        /// so accepting runs as a chain of StartAccept and ProcessAccept calls.
        /// </summary>
        private async Task ProcessAccept( SocketAsyncEventArgs acceptEventArgs )
        {
            if ( acceptEventArgs.SocketError != SocketError.Success )
            {
                var rejectedSession = (PanelSession)acceptEventArgs.UserToken;
                HandleBadAccept( acceptEventArgs );
                // A failed accept has already been cleaned up by HandleBadAccept. The chain stops
                // when Stop has cleared listenSocket or the accept was aborted; any other error
                // posts a new accept.
                if ( listenSocket == null || acceptEventArgs.SocketError == SocketError.OperationAborted ) return;
                await StartAccept();
                return;
            }

            log.Debug( "Processing Accept on Server" );
            //process client receive saea
            SocketAsyncEventArgs receiveArgs = new SocketAsyncEventArgs();
            receiveArgs.Completed += IO_Receive;
            receiveArgs.SetBuffer( new Byte[288], 0, 288 );

            SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();
            sendArgs.Completed += IO_Send;
            sendArgs.SetBuffer( new Byte[288], 0, 288 );

            // Both args carry the session as UserToken, and every I/O handler below gets the
            // session back from it.
            var session = new PanelSession( this, receiveArgs, sendArgs );
            receiveArgs.UserToken = session;
            sendArgs.UserToken = session;
            session.ActivityTimeout += Panel_TimedOut;
            session.CommandCompleted += Panel_CommandCompleted;
            //Save Accepted Socket for use and Clean able AcceptPool Item for use
            receiveArgs.AcceptSocket = acceptEventArgs.AcceptSocket;
            session.SendArgs.AcceptSocket = acceptEventArgs.AcceptSocket;

            // The next session id from the state manager is cast to ushort, keeping its low 16
            // bits; for example 65,537 becomes 1.
            session.MarkAsActive( (ushort)await panelStateManager.GetNextSessionId() );

            // The accept args are no longer needed once the socket has been copied out, so they go
            // back to the pool.
            acceptArgsPool.Push( acceptEventArgs );

            //Start our read and write processes for receive SAEA
            await StartReceive( receiveArgs );
            //Start listening for another connection to be accepted
            await StartAccept();
        }

        /// <summary>
        /// Rearms a receive of up to 288 bytes at the args' existing offset. If the socket or
        /// buffer is missing, or ReceiveAsync finished at once, ProcessReceive runs directly;
        /// otherwise IO_Receive calls it on completion.
        /// </summary>
        private async Task StartReceive( SocketAsyncEventArgs receiveSendEventArgs )
        {
            var panel = (PanelSession)receiveSendEventArgs.UserToken;
            if ( panel != null )
            {
                log.DebugFormat( "Panel {0} called start receive", panel.GlobalIdentifier );
            }
            try
            {
                receiveSendEventArgs.SetBuffer( receiveSendEventArgs.Offset, 288 );
                // The short-circuit chain yields false without calling ReceiveAsync when the args,
                // socket or buffer is null.
                bool willRaiseEvent = receiveSendEventArgs != null && receiveSendEventArgs.AcceptSocket != null && receiveSendEventArgs.Buffer != null && receiveSendEventArgs.AcceptSocket.ReceiveAsync( receiveSendEventArgs );
                if ( !willRaiseEvent )
                {
                    await ProcessReceive( receiveSendEventArgs );
                }
            }
            catch ( InvalidOperationException ex )
            {
                // ReceiveAsync throws InvalidOperationException when the args are already in use;
                // the session is then closed with SocketErrorOnReceive.
                log.ErrorFormat( "Panel {0} Error Starting Receive", panel.GlobalIdentifier );
                await CloseClientSocket( receiveSendEventArgs, PanelDisconnectionReason.SocketErrorOnReceive );
            }
        }

        /// <summary>
        /// Processes one completed receive. A socket error or zero bytes closes the session, zero
        /// bytes meaning the panel closed its side. Otherwise the bytes are split into packets,
        /// each handed to the panel director in order, and a new receive is started.
        /// </summary>
        private async Task ProcessReceive( SocketAsyncEventArgs receiveEventArgs )
        {
            try
            {
                var panel = receiveEventArgs.UserToken as PanelSession;
                log.DebugFormat( "Panel {0} called process receive", panel.GlobalIdentifier );
                if ( receiveEventArgs.SocketError != SocketError.Success )
                {
                    await CloseClientSocket( receiveEventArgs, PanelDisconnectionReason.SocketErrorOnReceive );
                    return;
                }

                if ( receiveEventArgs.BytesTransferred == 0 )
                {
                    //Call the generic CloseClientSocket() method that will do validations and eliminate User Token resources and close the client socket
                    await CloseClientSocket( receiveEventArgs, PanelDisconnectionReason.PanelClosedConnection );
                    return;
                }

                //Panel Communication Logic
                var totalCollectedBytes = receiveEventArgs.BytesTransferred;
                var bytesRead = 0;
                var offset = receiveEventArgs.Offset;
                var moreData = true;
                do
                {
                    try
                    {
                        PanelHeader header;
                        // FromBytes returns whether more data may follow and reports through
                        // bytesRead how many bytes the packet consumed.
                        moreData = PanelHeader.FromBytes( panel, receiveEventArgs.Buffer, offset, totalCollectedBytes, out header, out bytesRead );
                        // Offset and remaining count only advance when a header was produced.
                        if ( header != null )
                        {
                            log.DebugFormat( "Panel {0} received command of type {1} with {2} Content Bytes", panel.GlobalIdentifier, header.PacketType, header.Content.Length );
                            offset += bytesRead;
                            totalCollectedBytes -= bytesRead;
                            // Each packet is fully handled before the next is parsed, so commands
                            // from one panel are processed in arrival order.
                            await panelDirector.HandleCommand( panel, header );
                        }
                    }
                    catch ( Exception ex )
                    {
                        // The panel is either lying to us or an attack is being mounted
                        if ( ex is DecryptionFailedException || ex.InnerException is DecryptionFailedException )
                        {
                            // A decryption failure, direct or wrapped as the inner exception,
                            // closes the session with DecryptionError and starts no new receive;
                            // any other error is rethrown to the outer catch.
                            log.Error( String.Format( "Error Decrypting packet from panel {0}", panel.MacAddress ), ex );
                            await CloseClientSocket( panel.ReceiveArgs, PanelDisconnectionReason.DecryptionError );
                            return;
                        }
                        else
                        {
                            throw;
                        }
                    }
                } while ( moreData && totalCollectedBytes > 0 );

                // Read the next packet
                await StartReceive( receiveEventArgs );
            }
            catch ( Exception ex )
            {
                // Any other failure, including rethrown parse errors and errors from the director,
                // closes the session with SocketErrorOnReceive.
                log.Error( "Error Parsing Header", ex );
                await CloseClientSocket( receiveEventArgs, PanelDisconnectionReason.SocketErrorOnReceive );
                return;
            }
        }

        /// <summary>
        /// Tears down one session. It removes the session from the state manager with the reason
        /// and frees both args' buffers. It then shuts down, disconnects and closes the socket,
        /// clears the socket on both args and disposes the session. Each step has its own catch, so
        /// a failure in one does not stop the rest.
        /// </summary>
        private async Task CloseClientSocket( SocketAsyncEventArgs e, PanelDisconnectionReason disconnectReason )
        {
            var session = e.UserToken as PanelSession;
            var wasActive = session.Active;
            log.WarnFormat( "Panel {0} is being disconnected due to {1}", session.GlobalIdentifier, disconnectReason );

            // Signal to everyone that the session was disconnected and to clean it up
            await panelStateManager.RemoveConnection( session, disconnectReason );
            try
            {
                bufferManager.FreeBuffer( session.SendArgs ); // So that we don't fragment the memory space.
            }
            catch { }
            try
            {
                bufferManager.FreeBuffer( session.ReceiveArgs ); // So that we don't fragment the memory space.
            }
            catch { }
            try { e.AcceptSocket.Shutdown( SocketShutdown.Both ); }
            catch ( Exception ex ) { }
            if ( e.AcceptSocket != null )
            {
                // Disconnect with reuseSocket true is followed by Close, and the reference is then
                // cleared, so a later StartSend on these args sends nothing.
                try { e.AcceptSocket.Disconnect( true ); }
                catch { }
                try { e.AcceptSocket.Close(); }
                catch { }
                //Clear out the accept socket since we have no way of tracking panels through accepting connections
                e.AcceptSocket = null;
            }
            // The send args hold the same socket, so their reference is cleared too.
            if ( session.SendArgs != null )
            {
                session.SendArgs.AcceptSocket = null;
            }
            try { session.Dispose(); }
            catch { }
        }

        /// <summary>
        /// Closes any socket a failed accept produced and returns the args to the pool for reuse.
        /// </summary>
        private void HandleBadAccept( SocketAsyncEventArgs acceptEventArgs )
        {
            //This method closes the socket and releases all resources, both managed and unmanaged. 
            //It internally calls Dispose.
            if ( acceptEventArgs.AcceptSocket != null ) acceptEventArgs.AcceptSocket.Close();
            acceptArgsPool.Push( acceptEventArgs );
        }

        /// <summary>
        /// Completed handler of each receive args: a Receive goes to ProcessReceive, a Send is
        /// routed to ProcessSend as well, and any other operation throws ArgumentException.
        /// </summary>
        private async void IO_Receive( object sender, SocketAsyncEventArgs e )
        {
            // determine which type of operation just finished and call the appropriate handler
            switch ( e.LastOperation )
            {
                case SocketAsyncOperation.Receive:
                    await ProcessReceive( e );
                    break;
                case SocketAsyncOperation.Send:
                    await ProcessSend( e ); //Also accounted for even though it should be take care of with SAEA in the sendArgs
                    break;
                default:
                    throw new ArgumentException( "The last operation completed on the socket was not a receive" );
            }
        }

        /// <summary>
        /// Sends one packet on a session's send args. The session's Reset handle is waited on
        /// before copying and set again once the send finishes: here when SendAsync completes at
        /// once, otherwise in IO_Send. With no socket the call returns without sending.
        /// </summary>
        public async Task StartSend( SocketAsyncEventArgs sendEventArgs, byte[] toSend )
        {
            var session = sendEventArgs.UserToken as PanelSession;
            log.DebugFormat( "Panel {0} called start send", session.GlobalIdentifier );

            if ( sendEventArgs.AcceptSocket != null )
            {
                session.Reset.WaitOne();
                // The buffer window is resized to exactly the packet length before the copy, so
                // toSend must fit in the args' buffer from its offset.
                sendEventArgs.SetBuffer( sendEventArgs.Offset, toSend.Length );
                Buffer.BlockCopy( toSend, 0, sendEventArgs.Buffer, sendEventArgs.Offset, toSend.Length );

                bool willRaiseEvent = sendEventArgs.AcceptSocket.SendAsync( sendEventArgs );
                if ( !willRaiseEvent )
                {
                    await ProcessSend( sendEventArgs );
                    session.Reset.Set();
                }
            }
        }

        /// <summary>
        /// Completed handler of each send args: runs ProcessSend for a Send, then always sets
        /// Reset, which releases a waiting StartSend on this session even after a failed send.
        /// </summary>
        private async void IO_Send( object sender, SocketAsyncEventArgs e )
        {
            var panel = e.UserToken as PanelSession;

            switch ( e.LastOperation )
            {
                case SocketAsyncOperation.Send:
                    await ProcessSend( e );
                    break;
            }
            panel.Reset.Set();
        }


        /// <summary>
        /// Only checks for a send error, which closes the session with SocketErrorOnSend; a
        /// successful send needs no further work.
        /// </summary>
        private async Task ProcessSend( SocketAsyncEventArgs e )
        {
            var session = e.UserToken as PanelSession;
            log.DebugFormat( "Panel {0} called process send", session.GlobalIdentifier );
            if ( e.SocketError != SocketError.Success )
            {
                //Call the generic CloseClientSocket() method that will do validations and eliminate User Token resources and close the client socket
                log.WarnFormat( "Panel {0} failed to send", session.GlobalIdentifier );
                await CloseClientSocket( e, PanelDisconnectionReason.SocketErrorOnSend );
            }
        }

        /// <summary>
        /// Creates accept args wired to AcceptEventArgs_Completed; used to prefill the pool in Init
        /// and for each new accept in StartAccept.
        /// </summary>
        private SocketAsyncEventArgs CreateNewSEAForAccept()
        {
            SocketAsyncEventArgs acceptEventArg = new SocketAsyncEventArgs();
            acceptEventArg.Completed += AcceptEventArgs_Completed;

            return acceptEventArg;
        }

        /// <summary>
        /// Completion path for accepts that did not finish at once.
        /// </summary>
        private async void AcceptEventArgs_Completed( object sender, SocketAsyncEventArgs e )
        {
            await ProcessAccept( e );
        }

        /// <summary>
        /// Drains the accept pool, disposing each args object.
        /// </summary>
        private void DisposeAllSaeaObjects()
        {
            while ( acceptArgsPool.Count > 0 )
            {
                SocketAsyncEventArgs eventArgs = acceptArgsPool.Pop();
                eventArgs.Dispose();
            }
        }
    }
}
