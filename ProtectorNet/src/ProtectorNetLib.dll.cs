using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.DirectoryServices;
using System.Net.Sockets;
using System.Threading.Tasks;
using ProtectorNet.AD;
using ProtectorNet.APB;
using ProtectorNet.Announcer;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.ByteTable;
using ProtectorNet.CameraIntegration;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking;
using ProtectorNet.Notifications;

namespace ProtectorNet
{
    public enum ReportOutputTo
    {
        Screen,
        PDF,
        CSV
    }

    /// <summary>
    /// Stored as a byte; Automatic is 0, so an unset value falls back to automatic selection.
    /// </summary>
    public enum ServerConnectWithMode : byte
    {
        /// <summary>
        /// Use IP or HostName based on Hostname setting (Hostname is Automatic)
        /// </summary>
        Automatic,
        /// <summary>
        /// Use the server ip address
        /// </summary>
        IPAddress,
        /// <summary>
        /// Let the Client DNS figure out which address to connect on
        /// </summary>
        HostName
    }

    public enum StandardSystemFormat
    {
        /// <summary>
        /// Valnebex 42-bit Card Format
        /// </summary>
        [Description("Valnebex 42 Bit")]
        Standard,
    }

    public enum TCPConnectionMode
    {
        [Description("Static IP")]
        Static,
        [Description("Automatic (DHCP)")]
        DHCP
    }

    public enum UserDescriptionType
    {
        [Description("String")]
        String,
        [Description("Checkbox")]
        Checkbox,
        [Description("Dropdown")]
        Dropdown,
        [Description("Date")]
        Date,
    }

    /// <summary>
    /// Colors attached to each value are for display; NotAllowed is 0, so the default mode is Not
    /// Allowed.
    /// </summary>
    public enum UserTimeZoneMode
    {
        [MappedToColor("#ab0000")]
        [Description("Not Allowed")]
        NotAllowed,
        [MappedToColor("#0e7b00")]
        [Description("Allowed")]
        Allowed
    }

    public enum WifiSecurityType
    {
        [Description("No Encyption (Not Reccomended)")]
        None,
        [Description("WEP-40 (Not Reccomended)")]
        WEP40,
        [Description("WEP-104 (Not Reccomended)")]
        WEP104,
        [Description("WPA")]
        WPA,
        [Description("WPA2 Personal")]
        WPA2Personal,
        [Description("WPA 1/2 Automatic")]
        WPAAuto,
    }

    public static class UserStrings
    {
        /// <summary>
        /// Names of the named streams that hold a user's profile picture and its thumbnail; readers
        /// and writers must use the same constant.
        /// </summary>
        public const string ProfilePictureNamedStream = "ProfilePicture";

        public const string ProfilePictureThumbnailNamedStream = "ProfileThumbnail";
    }
}

namespace ProtectorNet.Announcer
{
    public enum AnnounceCommand : byte
    {
        SendIPToPanel = 0x01
    }

    public enum AnnouncePacketFlags : byte
    {
        /// <summary>
        /// Value 0 is the broadcast flag, so a zero-initialized flag byte already marks a packet as
        /// broadcast.
        /// </summary>
        BroadcastPacket = 0
    }

    /// <summary>
    /// Byte-sized so it fits in a single byte of an announce packet.
    /// </summary>
    public enum AnnouncerType : byte
    {
        AnyServer,
        AnyPanel,
        ODMServer,
        ODMPanel
    }
}

namespace ProtectorNet.APB
{
    public enum APBStatusCode
    {
        Valid,
        /// <summary>
        /// Hard APB Violation
        /// </summary>
        HardViolation,
        /// <summary>
        /// Soft APB Violation
        /// </summary>
        SoftViolation,
    }

    public interface IAPBManager : IAppComponent
    {

        void UserIn(ITenantConfig session, DateTime updateTime, User user, IEnumerable<Card> cards, Site site, Area area);

        Task ClearUserStatesBySite(ITenantConfig config, int siteId);

        Task ClearUserStatesByCustomer(ITenantConfig config, int customerId);

        Task ClearUserStatesByUser(ITenantConfig config, int userId, int? siteId);

        /// <summary>
        /// Updates a panel's record of where users currently are in the building if and ONLY IF the panel has
        /// the forced update flag
        /// </summary>
        /// <remarks>
        /// This method is now basically obsolete because the transition over to the message queue
        /// </remarks>
        /// <param name="session"></param>
        Task SendPositionsToPanel(IPanelSession session);
    }
}

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Byte values sent to and from panels; members are grouped in numeric bands (doors from 0x01,
    /// readers from 0x14, I/O boards from 0x1E) and are not contiguous, so a cast from an unlisted
    /// byte yields an unnamed value.
    /// </summary>
    public enum DeviceType : byte
    {
        Disabled = 0x00,
        Door_Module = 0x01,
        Door_Aperio = 0x02,
        Door_Contact_Aperio = 0x0b,

        Reader = 0x14,
        Reader_Aperio = 0x15,

        IO8_Board = 0x1E,
        IO8_Elevator = 0x1F,
    }

    /// <summary>
    /// Each member is a distinct single bit, so values can be OR-ed together to name several door
    /// panel tables in one ushort mask, e.g. DoorConfigTable | UserTable = 0x0500.
    /// </summary>
    public enum DoorPanelTables : ushort
    {
        [Description("Door Holiday Time Zone Configuration Table")]
        DoorHolidayTimeZoneTable = 0x0001,
        [Description("Door Time Zone Configuration Table")]
        DoorTimeZoneTable = 0x0002,
        [Description("User Holiday Time Zone Configuration Table")]
        UserHolidayTimeZoneTable = 0x0004,
        [Description("User Time Zone Configuration Table")]
        UserTimeZoneTable = 0x0008,
        [Description("Door Holiday Group Configuration Table")]
        DoorHolidayGroupTable = 0x0010,
        [Description("User Holiday Group Configuration Table")]
        UserHolidayGroupTable = 0x0020,
        [Description("IO Configuration Table")]
        IOConfigTable = 0x0040,
        [Description("Reader Configuration Table")]
        ReaderConfigTable = 0x0080,
        [Description("Door Configuration Table")]
        DoorConfigTable = 0x0100,
        [Description("User Name Configuration Table")]
        UserNameTable = 0x0200,
        [Description("User Configuration Table")]
        UserTable = 0x0400,
        [Description("Door OTR Time Zone Configuration Table")]
        DoorOTZTable = 0x0800,
        [Description("Door Panel Configuration Table")]
        PanelConfigTable = 0x1000,
    }

    /// <summary>
    /// Bit flags like DoorPanelTables, but the same bit means a different table here (0x0400 is
    /// PanelConfigTable, not UserTable), so a mask is only meaningful alongside the panel kind it
    /// was built for.
    /// </summary>
    public enum ElevatorPanelTables : ushort
    {
        UserTable = 0x01,
        UserFloorTable = 0x02,
        UserTimeZoneTable = 0x04,
        UserHolidayGroupTable = 0x08,
        UserHolidayTimeZoneTable = 0x10,
        DeviceConfigTable = 0x20,
        FloorTimeZoneTable = 0x40,
        FloorHolidayGroupTable = 0x80,
        FloorHolidayTimeZoneTable = 0x0100,
        FloorOTZTable = 0x0200,
        PanelConfigTable = 0x0400,
    }

    public interface IByteTableManager
    {
        /// <summary>
        /// Gets information about the version of tables stored on the panel
        /// </summary>
        /// <param name="session"></param>
        Task<PanelTableVersionInfo> GetVersionInfo(IPanelSession session);

        /// <summary>
        /// Writes a table to a panel along with the specified version number
        /// </summary>
        /// <param name="config"></param>
        /// <param name="versionNumber"></param>
        /// <param name="data"></param>
        /// <param name="tableType"></param>
        Task<PanelSpecificTableInfo> FormatAndWriteTable<FT, DT, TT>(ITenantConfig config, 
                                                                    Customer customer, 
                                                                    HardwarePanel panel, 
                                                                    uint versionNumber, 
                                                                    DT data, 
                                                                    ushort tableType) 
            where DT : TableCollection<TT>
            where TT : IValidatableObject
            where FT : TableFormatter<TT, DT>;

        /// <summary>
        /// Gets the data from a panel's table
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelTable"></param>
        /// <returns></returns>
        Task<ByteTableData> GetTableData(IPanelSession session, DoorPanelTables panelTable);

        /// <summary>
        /// Overload chosen by the enum type passed, so the caller selects the panel family through
        /// the table enum rather than a separate argument.
        /// </summary>
        Task<ByteTableData> GetTableData(IPanelSession session, ElevatorPanelTables panelTable);

        Task<ByteTableData> GetTableData(IPanelSession session, IOPanelTables panelTable);

        Task ClearTableData(ITenantConfig config, uint panelId);

        Task ClearTableData();
    }

    public interface IByteTableScheduler
    {
        Task GenerateTables(ITenantConfig config, uint verionNumber, params HardwarePanel[] panels);
    }

    /// <summary>
    /// Single-bit flags filling all sixteen bits of the ushort; OutputHTZTable at 32768 is the top
    /// bit, so a new member would not fit without widening the underlying type.
    /// </summary>
    public enum IOPanelTables : ushort
    {
        UserTable = 1,
        UserActionTable = 2,
        UserTimeZoneTable = 4,
        UserHolidayGroupTable = 8,
        UserHolidayTimeZoneTable = 16,
        DeviceConfigTable = 32,
        FloorTimeZoneTable = 64,
        DeviceHolidayGroupTable = 128,
        FloorHolidayTimeZoneTable = 256,
        FloorOTZTable = 512,
        PanelConfigTable = 1024,
        DoorOTZTable = 2048,
        InputTZTable = 4096,
        InputHTZTable = 8192,
        OutputTZTable = 16384,
        OutputHTZTable = 32768,
    }
}

namespace ProtectorNet.CameraIntegration
{
    public enum CameraIntegratorType
    {
        /// <summary>
        /// Only this integrator sets a maximum of 16 camera-to-device associations, matching the
        /// largest 4x4 matrix; the others use the attribute's defaults.
        /// </summary>
        [Description("ValnebexNet")]
        [CameraIntegratorConfiguration(MaxCameraToDeviceAssociatons = 16)]
        ValnebexNet,

        [Description("Milestone")]
        [CameraIntegratorConfiguration]
        Milestone,

        [Description("exacqVision")]
        [CameraIntegratorConfiguration]
        ExacqVision,

        [Description("Digital Watchdog Spectrum")]
        [CameraIntegratorConfiguration]
        DWSpectrum,

        [Description("Valnebex Valerus")]
        [CameraIntegratorConfiguration]
        Valerus
    }

    public enum CameraStates
    {
        New,
        Updated,
        NotFound
    }

    public interface ICameraDisplayRenderer
    {
        RendererOutputType RendererType { get; }

        int MaxCamerasPerMatrix { get; }

        string[] RenderIntegratorsByType(CameraIntegrator integrator, IEnumerable<Camera> cameras);
    }

    public enum RendererOutputType
    {
        /// <summary>
        /// Outputs a complete page of html that should not be embedded in another document
        /// </summary>
        ExternalPage,
        /// <summary>
        /// Outputs a div with inline css, no body or html tags
        /// </summary>
        InlinePage,
    }

    public interface ICameraSyncronizer
    {
        bool SupportsGroups { get; }

        /// <summary>
        /// By default a failing call is attempted up to 3 times with 1000 between attempts; passing
        /// groups as null leaves them unfiltered only if the implementation treats null that way.
        /// </summary>
        SyncronizerResult SyncronizeCameras(MainDatabaseContext db, CameraIntegrator integrator, int maxAttemptsOnFalied = 3,
            int delayBetweenFailed = 1000, List<string> groups = null);

        List<KeyValuePair<string, string>> GetGroups(CameraIntegrator integrator, int maxAttemptsOnFalied = 3,
            int delayBetweenFailed = 1000);
    }

    /// <summary>
    /// Each value equals the number of tiles in the grid (2x2 = 4, 3x3 = 9, 4x4 = 16), so the
    /// number can be used directly as a camera count; Auto is 0 and therefore carries no count.
    /// </summary>
    public enum VideoMatrix
    {
        /// <summary>
        /// Automatically determine how many videos can fit
        /// </summary>
        [Description("Automatic")]
        Auto = 0,
        [Description("1x1")]
        SingleCamera = 1,
        [Description("2x2")]
        FourCameras = 4,
        [Description("3x3")]
        NineCameras = 9,
        [Description("4x4")]
        SixteenCameras = 16
    }
}

namespace ProtectorNet.CommServer
{


    /// <summary>
    /// Numeric values are set explicitly, starting at 0 for Unknown, so an uninitialized status
    /// reads as Unknown.
    /// </summary>
    public enum DoorStatus
    {
        [Description("Unknown")]
        Unknown = 0,
        [Description("Closed")]
        Closed = 1,
        [Description("Open")]
        Open = 2,
        [Description("Held Open")]
        Held_Open = 3,
        [Description("Forced Open")]
        Forced_Open = 4,
    }

    /// <summary>
    /// Byte values sent to the panel; OverrideTimeDuration is the mode that needs a duration to go
    /// with it.
    /// </summary>
    public enum FloorStatus : byte
    {
        OverrideOff = 0x00,
        OverrideOn = 0x01,
        OverrideAutoResume = 0x02,
        OverrideTimeDuration = 0x03,
    }

    public interface ICameraDeviceReturn
    {
        string DeviceType { get; set; }

        int DeviceId { get; set; }

        int CameraCount { get; set; }

        string TimeZone { get; set; }
    }

    /// <summary>
    /// Disposable, so the command's owner must dispose it once it has finished with it.
    /// </summary>
    public interface ICommand : IDisposable
    {
        byte CommandIdentifier { get; }

        uint PanelId { get; set; }

        /// <summary>
        /// Indicates whether this command is an acknowledgement of a request/response
        /// </summary>
        bool IsAcknowledgement { get; }

        /// <summary>
        /// Indicates whether this command requires some response
        /// </summary>
        bool RequiresReponse { get; }

        /// <summary>
        /// The expected reponse type (null if this command doesn't expect a response
        /// </summary>
        PanelPacketType? SuccessResponse { get; }

        PanelPacketType? FailedResponse { get; }

        ServerPacketType PacketType { get; }

        /// <summary>
        /// A unique ID used for group number generation as well as from within
        /// in order to identify this command
        /// </summary>
        string CommandId { get; }

        event EventHandler<CommandSuccessfulEventArgs> CommandSuccessful;

        event EventHandler<CommandCompleteEventArgs> CommandComplete;

        event EventHandler<CommandFailedEventArgs2> CommandFailed;

        ServerCommand ToServerCommand(IPanelSession session);

        IEnumerable<TablePacket> GetPayloadData(IPanelSession session);

        void MarkCommandAsFailed(string reason);

        void MarkCommandAsSuccess();
    }

    /// <summary>
    /// ExecutionStarted and ExecutionCompleted are read-only and change only through
    /// MarkExecutionStarted and MarkExecutionCompleted, so the executor must call those in that
    /// order.
    /// </summary>
    public interface ICommandGroup : IDisposable
    {
        string GroupIdentifier { get; }

        uint PanelId { get; }

        /// <summary>
        /// Keyed by int, so the order in which commands run follows the keys, not the order in
        /// which they were added.
        /// </summary>
        SortedList<int, ICommand> Commands { get; }

        /// <summary>
        /// This adds a toggle that will terminate command execution immediately following a failed command
        /// </summary>
        bool RequireSuccessToContinue { get; }

        /// <summary>
        /// A read-only field indicating whether execution has started on this command group
        /// </summary>
        bool ExecutionStarted { get; }

        /// <summary>
        /// A read-only field indicating whether the execution has completed and this group is basically finished executing
        /// </summary>
        bool ExecutionCompleted { get; }

        event EventHandler<CommandSuccessfulEventArgs> CommandSuccessful;

        event EventHandler<CommandCompleteEventArgs> CommandComplete;

        event EventHandler<CommandFailedEventArgs2> CommandFailed;

        event EventHandler<CommmandGroupCompletedEventArgs> Completed;

        void AddCommand(ICommand command);

        void MarkExecutionStarted();

        void MarkExecutionCompleted();
    }

    public interface ICommunicationServer : IAppComponent
    {
        TCPServerConfiguration Config { get; }

        void Init();

        /// <summary>
        /// Sends a byte array to the client, the sendEventArgs object should have it's buffer set to the toSend object before calling
        /// this otherwise the send wont do anything.
        /// </summary>
        /// <param name="sendEventArgs"></param>
        /// <param name="toSend"></param>
        /// <returns></returns>
        Task StartSend(System.Net.Sockets.SocketAsyncEventArgs sendEventArgs, byte[] toSend);
    }

    public interface IEmailNotifier
    {
        Task TrySendNotification(IPanelSession panelSession, HardwarePanel doorPanel,
            params INotification[] notifications);

        Task TrySendNotification(ITenantConfig tenant, int customerId, int partitionId, params INotification[] notifications);
    }

    public interface IEventProcessor
    {
        Task<INotification> ToNotification(IPanelSession session, IPanelEvent panelEvent, uint panelId);

        Task<INotification> HandleCustomPanelTimeRequestedEvent(Site site, HardwarePanel doorPanel, DateTime time);
    }

    public interface IFirmwareUpdateNotifier
    {
        void Connected(IPanelSession session, bool outOfDate);

        bool NeedsUpdate(IPanelSession session);
    }

    public interface INotificationManager
    {
        Task SendNotifications(IPanelSession session, HardwarePanel panel, params INotification[] notifications);

        Task SendNotifications(ITenantConfig tenant, IExecutableActionPlan actionPlan, params INotification[] notifications);

        Task SendNotifications(ITenantConfig tenant, ActionPlan actionPlan, params INotification[] notifications);

        /// <summary>
        /// Notification is sent out immediately for all refreshes
        /// </summary>
        /// <param name="session"></param>
        /// <param name="notification"></param>
        Task Broadcast(IPanelSession session, INotification notification);

        Task LDAPConflictMessage(int customerId, int conflictCount);
    }

    public interface IPanelDataManager
    {
        Task<ICameraDeviceReturn> HasCameraForDoor(ITenantConfig session, int doorId);

        Task<ICameraDeviceReturn> HasCameraForElevator(ITenantConfig session, int elevatorId);

        Task<ICameraDeviceReturn> HasCameraForFloor(ITenantConfig session, int floorId);

        Task<ICameraDeviceReturn> HasCameraForReader(ITenantConfig session, int readerId);

        /// <summary>
        /// Finds a Card record by its SiteCode and CardNum
        /// </summary>
        /// <param name="session"></param>
        /// <param name="siteCode"></param>
        /// <param name="cardnum"></param>
        /// <returns></returns>
        Task<Card> FindCard(ITenantConfig session, int siteCode, int cardnum,  bool includeUser = false);


        Task<Site> FindSite(ITenantConfig session, int siteId);

        /// <summary>
        /// Finds a User record by its userid
        /// </summary>
        /// <param name="session"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<User> FindUser(ITenantConfig session, int userId);

        Task<string> FindNameOfCrisisLevel(ITenantConfig session, int panelId, int level);

        Task<PanelRelayConfiguration> FindRelay(ITenantConfig session, int panelId, int relayIndex);

        Task<PanelInputConfiguration> FindInput(ITenantConfig session, int panelId, int inputIndex);

        Task<UnmanagedDoor> FindUnmanagedDoorForInput(ITenantConfig session, PanelInputConfiguration inputConfig);

        Task<IEnumerable<UnmanagedDoorWithPanelConfig>> FindUnmanagedDoorsForPanel(ITenantConfig session, uint panelId);
        /// <summary>
        /// Finds a reader by its reader id
        /// </summary>
        /// <param name="session"></param>
        /// <param name="readerId"></param>
        /// <returns></returns>
        Task<Reader> FindReader(ITenantConfig session, int readerId);

        Task<Door> FindDoor(ITenantConfig session, int panelId, int indexOnPanel);

        Task<Door> FindDoorByReader(ITenantConfig session, int panelId, int readerId);

        Task<Customer> FindCustomer(ITenantConfig session, int customerId);

        Task<HardwarePanel> FindPanel(ITenantConfig session, int panelId);

        Task WriteNotifications(IPanelSession session, IEnumerable<INotification> notifications);

        Task WriteNotifications(ITenantConfig config, int customerId, int partitionId, IEnumerable<INotification> notifications);

        Task<bool> IsRegistered(ITenantConfig session, string macAddress);

        Task<PanelModel> FindPanelModelByFirmwareType(ITenantConfig session, FirmwareVersion.FirmwareDeviceType deviceType);

        Task<PanelModel> FindPanelModelById(ITenantConfig session, int modelId);

        Task<List<Card>> FindCardsForUser(ITenantConfig session, int userId);

        /// <summary>
        /// By default the site is included, deleted panels are skipped and the cache is used; set
        /// skipCache when a fresh read is required.
        /// </summary>
        Task<HardwarePanel> FindPanelByMac(ITenantConfig session, string macAddress, bool includeSite = true, bool includeDeleted = false, bool skipCache = false);

        Task<EmailConfiguration> GetEmailConfiguration(ITenantConfig tenant, int customerId);

        Task<Dictionary<NotificationType, List<string>>> GetRecipientsForNotificationTypes(ITenantConfig tenant,
            int partitionId, List<NotificationType> notificationTypes);

        Task<Area> FindArea(ITenantConfig session, int siteId, int areaNum);

        Task<Floor> FindFloor(ITenantConfig session, int panelId, int relayIndex);
        
        Task<Elevator> FindElevator(ITenantConfig session, int panelId, int elevatorIndex);

        Task<Elevator> FindElevatorByReader(ITenantConfig session, int panelId, int readerId);

        Task<bool> HasDoorsSupportingAPB(ITenantConfig session, int panelId);

        /// <summary>
        /// Takes the cache entry name, so the caller must build the same key the cached lookup
        /// used.
        /// </summary>
        void ClearCacheEntry(string name);

        /// <summary>
        /// Updates a panel's connection information (mac address, firmware version, firmware status, ip address)
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelId"></param>
        /// <param name="firmwareVersion"></param>
        /// <param name="firmwareOutOfDate"></param>
        /// <param name="ipAddress"></param>
        Task UpdatePanelConnectionInfo(IPanelSession session, int panelId, DateTime connectTime, FirmwareVersion firmwareVersion,
                                       bool firmwareOutOfDate, string ipAddress);

        Task UpdateAESKey(ITenantConfig session, int panelId, string key);
    }

    /// <summary>
    /// Logic used to redirect panel commands to method(s) that will handle them based on the PanelPacketType property set in commands
    /// </summary>
    public interface IPanelDirector
    {
        Task<bool> HandleCommand(IPanelSession session, IPanelHeader header);
    }

    public interface IPanelFirmwareUpdateManager
    {
        void PanelLoggedIn(IPanelSession panel);

        /// <summary>
        /// Returns the mac address of the panel that's currently being updated
        /// </summary>
        /// <returns></returns>
        string GetCurrentlyUpdatingMac();

        /// <summary>
        /// Determines if a given panel can currently be updated and updates it if it can
        /// </summary>
        /// <remarks>
        /// This is also responsible for toggling and removing the lockout status as well as logging
        /// and reporting errors in the event that one occurs
        /// </remarks>
        /// <param name="panel"></param>
        bool TryUpdatePanel(IPanelSession panel);
    }

    /// <summary>
    /// Defines the properties a panel header will use
    /// </summary>
    public interface IPanelHeader
    {
        byte[] Content { get; set; }

        byte HeaderByte { get; set; }

        PanelPacketType PacketType { get; set; }

        uint PanelId { get; set; }

        bool IsEncrypted { get; set; }

        byte? PacketId { get; set; }
    }

    /// <summary>
    /// Also an ITenantConfig, so a panel session can be passed anywhere a tenant configuration is
    /// expected.
    /// </summary>
    public interface IPanelSession : IDisposable, ITenantConfig, ICloneable
    {
        bool Active { get; }

        string GlobalIdentifier { get; }

        SocketAsyncEventArgs ReceiveArgs { get; set; }

        SocketAsyncEventArgs SendArgs { get; set; }

        CommunicationServer Server { get; set; }

        /// <summary>
        /// Set through MarkAsActive, which takes the session id; there is no setter on the
        /// interface.
        /// </summary>
        ushort SessionId { get; }
        /// <summary>
        /// The panel Id for the session
        /// </summary>
        uint PanelId { get; set; }

        string MacAddress { get; set; }

        FirmwareVersion Version { get; set; }

        bool FirmwareCurrent { get; }

        int CustomerId { get; set; }

        int SiteId { get; set; }

        int PartitionId { get; set; }

        PanelModel PanelModel { get; set; }

        /// <summary>
        /// Indicates whether this panel should use any sort of encryption
        /// </summary>
        bool IsEncypted { get; set; }

        /// <summary>
        /// The encryption key for this panel if it is set to use encryption
        /// </summary>
        byte[] EncryptionKey { get; set; }

        /// <summary>
        /// The new encryption key for this panel if it is set to use encryption and we are in the middle of updating the key
        /// </summary>
        string NewKey { get; set; }

        /// <summary>
        /// Whether or not we want this system to use the new packetizing format when doing comm server to panel communiction
        /// </summary>
        /// <remarks>
        /// Earlier versions of pnet use a different packetizing format than 2.3. This check lets the server know if we are dealing with a panel
        /// that uses 2.2 formatting and needs to be downgraded
        /// </remarks>
        bool IsNewFormat { get; set; }

        string IpAddress { get; set; }

        /// <summary>
        /// Keeps track of the number of failed contact attempts
        /// </summary>
        int KeepAliveCount { get; set; }

        /// <summary>
        /// Indicates whether we should be synchronzing time for the panel
        /// </summary>
        bool ShouldSyncTime { get; }

        /// <summary>
        /// The time zone info for the panel (NEEDED IF THE PANEL SYNC'S TIME WITH THE SERVER)
        /// </summary>
        /// <remarks>
        /// THIS IS NOT PERSISTED BETWEEN LOGINS!!! You must grab the value from the panel
        /// </remarks>
        TimeZoneInfo TimeZoneInfo { get; set; }

        void UpdateLastContact();

        void MarkAsActive(ushort sessionId);

        void MarkAsInactive();

        /// <summary>
        /// Called when we recieve a packet from a panel
        /// </summary>
        /// <returns></returns>
        Task ReceivedPacket(PanelPacketType packetType);

        Task Send(ICommand command);

        /// <summary>
        /// Accepts several commands in one call through params, in the order they are given.
        /// </summary>
        Task ChainedSend(params ICommand[] commands);
    }
}

namespace ProtectorNet.AD
{
    /// <summary>
    /// The type of entry a persistence record is for
    /// </summary>
    public enum ADEntryType : byte
    {
        User,
        Group,
        /// <summary>
        /// Unknown is pinned at 0xFF so that User and Group keep the values 0 and 1 and any new
        /// member added before it does not shift them.
        /// </summary>
        Unknown = 0xFF
    }

    /// <summary>
    /// Values are 1, 2 and 4, distinct single bits, so they can be tested or combined as flags.
    /// </summary>
    public enum ADSyncMode
    {
        /// <summary>
        /// Synchronizes NEW records, UPDATED records, and DELETED records
        /// </summary>
        Differential = 1,
        /// <summary>
        /// Synchronize NEW records and UPDATED records (no deletions are handled)
        /// </summary>
        InitialSync = 2,
        /// <summary>
        /// Synchronizes deleted records
        /// </summary>
        /// <remarks>
        /// This mode is extremely resource expensive so should only be used when a general cleanup/audit
        /// over the data in the database is desired
        /// </remarks>
        FullSync = 4
    }

    public interface IADDataManager
    {
        /// <summary>
        /// Each tuple pairs a directory object Guid with its search result and the matching local
        /// User; alreadyProcessed lists Guids to be passed over.
        /// </summary>
        Task AddOrUpdateUsers(MainDatabaseContext db, ADConfiguration configuration, List<Tuple<Guid, SearchResult, User>> users, List<UserDescriptionField> customFields, List<Guid> alreadyProcessed);

        Task RemoveUsers(MainDatabaseContext db, List<Guid> ids);

        /// <summary>
        /// Updates a Users group by adding a new one or updating the existing one
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fields"></param>
        Task UpdateGroup(MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields);

        /// <summary>
        /// Deletes a group
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fields"></param>
        Task RemoveGroup(MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields);

        /// <summary>
        /// Updates the users assigned to a particular group and returns a list of users that changed
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userPaths"></param>
        Task<List<Guid>> UpdateGroupsUsers(MainDatabaseContext db, ADConfiguration configuration, Guid id, SearchResult searchResult, List<string> userPaths, List<UserDescriptionField> customFields);

        Task MarkConflictedRecords(MainDatabaseContext db);

        /// <summary>
        /// Cleans out users in the passed groups from the GroupUsers table
        /// </summary>
        /// <param name="ids"></param>
        Task RemoveAllGroupsUsers(MainDatabaseContext db, params Guid[] ids);

        /// <summary>
        /// Updates a component's last sync time with the time provided
        /// </summary>
        /// <param name="date"></param>
        Task UpdateLastSync(MainDatabaseContext db, DateTime? date = null);

        Task ClearCache(MainDatabaseContext db, int customerId);

        Task<ADConfiguration> GetConfiguration(MainDatabaseContext db);

        Task CleanupUsersWithNoApg(MainDatabaseContext db);

        event EventHandler<UserDisabledEventArgs> UserDisabled;
    }

    public interface IADManager : IAppComponent
    {
        /// <summary>
        /// Gets a deep copy of the current configuration
        /// </summary>
        /// <returns></returns>
        ADConfiguration GetConfiguration();

        /// <summary>
        /// Gets a configuration asyncronously
        /// </summary>
        /// <returns></returns>
        Task<ADConfiguration> GetConfigurationAsync();

        Task UpdateConfiguration(bool forceRefresh);

        Task ClearCache(int customerId);

        /// <summary>
        /// Searches the server for groups
        /// </summary>
        /// <param name="filter">An LDAP filter</param>
        /// <returns></returns>
        List<ADGroupInfo> FindGroups(string filter = null);

        /// <summary>
        /// With no argument the sync runs in Differential mode.
        /// </summary>
        Task Synchronize(ADSyncMode syncMode = ADSyncMode.Differential);

        /// <summary>
        /// Finds a user by its path
        /// </summary>
        /// <param name="userPath"></param>
        /// <returns></returns>
        Task<SearchResult> FindUser(ADConfiguration config, string userPath);

        /// <summary>
        /// Finds a user by its user guid
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<SearchResult> FindUser(ADConfiguration config, Guid userId);

        /// <summary>
        /// Finds the possible attributes that we can use based on the AD configuration
        /// </summary>
        /// <returns></returns>
        List<string> FindPossibleAttributesForUser();
    }

    /// <summary>
    ///     Handles the logic of saving persistent tokens for future refreshing
    /// </summary>
    public interface IADPersistenceManager
    {
        /// <summary>
        ///     Saves a persistence token for when the system is shut down
        /// </summary>
        /// <param name="objType"></param>
        /// <param name="token"></param>
        void SaveToken(PersistenceFileType objType, ADPersistenceToken token);

        /// <summary>
        ///     Retreives a previously saved persistence token
        /// </summary>
        /// <param name="objType"></param>
        /// <returns></returns>
        ADPersistenceToken RetreiveToken(PersistenceFileType objType);

        /// <summary>
        ///     Clears all persistence tokens
        /// </summary>
        void ClearToken(PersistenceFileType objType = PersistenceFileType.All);
    }

    public enum LDAPCredentialMethod
    {
        [Description("Import From Single Field")]
        ImportSingleField,
        [Description("Import Card with Fixed Site Code")]
        FixedSiteCode,
        [Description("Import From Individual Fields")]
        ImportMultipleField
    }

    public enum LDAPCredentialType
    {
        Card,
        Pin,
    }

    /// <summary>
    ///     The type of object that is being saved and retreived using persistence tokens
    /// </summary>
    public enum PersistenceFileType
    {
        Group,
        User,
        /// <summary>
        /// Per its own comment, All is meant only for clearing tokens; it is the default of
        /// ClearToken so that call clears every type.
        /// </summary>
        All //Clear only
    }

    /// <summary>
    /// Bit values combined in a single integer; test a flag with a bitwise AND, e.g. 0x0202 holds
    /// both NORMAL_ACCOUNT and ACCOUNTDISABLE.
    /// </summary>
    public enum UserAccountControl
    {
        SCRIPT = 0x0001,
        ACCOUNTDISABLE = 0x0002,
        HOMEDIR_REQUIRED = 0x0008,
        LOCKOUT = 0x0010,
        PASSWD_NOTREQD = 0x0020,
        PASSWD_CANT_CHANGE = 0x0040,
        ENCRYPTED_TEXT_PWD_ALLOWED = 0x0080,
        TEMP_DUPLICATE_ACCOUNT = 0x0100,
        NORMAL_ACCOUNT = 0x0200,
        INTERDOMAIN_TRUST_ACCOUNT = 0x0800,
        WORKSTATION_TRUST_ACCOUNT = 0x1000,
        SERVER_TRUST_ACCOUNT = 0x2000,
        DONT_EXPIRE_PASSWORD = 0x10000,
        MNS_LOGON_ACCOUNT = 0x20000,
        SMARTCARD_REQUIRED = 0x40000,
        TRUSTED_FOR_DELEGATION = 0x80000,
        NOT_DELEGATED = 0x100000,
        USE_DES_KEY_ONLY = 0x200000,
        DONT_REQ_PREAUTH = 0x400000,
        PASSWORD_EXPIRED = 0x800000,
        TRUSTED_TO_AUTH_FOR_DELEGATION = 0x1000000,
        /// <summary>
        /// Written with leading zeros but equal to 0x4000000, which still fits the default int
        /// underlying type.
        /// </summary>
        PARTIAL_SECRETS_ACCOUNT = 0x0000000004000000,
    }
}

namespace ProtectorNet.BiDirectionalLink
{
    /// <summary>
    /// This interface allows MPMDataModel to maintain communication with some
    /// other class or piece of code that will communicate with the ProtectorNet Com
    /// Server.
    /// 
    /// This allows for bi-directional communication between websites/servers and our
    /// Comms Server.
    /// </summary>
    public interface ICommServerLink
    {
        /// <summary>
        /// Each event here corresponds to a request method on IWebServerLink; a sender on the web
        /// side raises a request and the comm server side handles it through these events.
        /// </summary>
        event EventHandler<TargetCustomerOrPartitionEventArgs> ConnectedPanelStatus;

        event EventHandler<TargetPanelByEventArgs> GetPanelTime;

        event EventHandler<UpdatePanelEventArgs> UpdatePanel;

        event EventHandler<TargetPanelByEventArgs> DisconnectPanel;

        /// <summary>
        /// Fired when we want to send a panel into firmware update mode
        /// </summary>
        event EventHandler<TargetPanelByEventArgs> PanelFirmwareUpdateMode;

        event EventHandler<DoorsCrisisLevelEventArgs> DoorCrisisMode;

        event EventHandler<OverrideDoorsEventArgs> OverrideDoors;

        event EventHandler<OverrideFloorsEventArgs> OverrideFloors;

        event EventHandler<OverrideRelaysEventArgs> OverrideRelays;

        event EventHandler<OverrideInputsEventArgs> OverrideInputs;

        event EventHandler<DoorsSelectionEventArgs> ResumeDoors;

        event EventHandler<FloorsSelectionEventArgs> ResumeFloors;

        event EventHandler<DoorsSelectionEventArgs> PulseDoors;

        event EventHandler<DoorSelectionEventArgs> GetAperioFirmwareVersion;

        event EventHandler<DoorSelectionEventArgs> ResetAperioDevice;

        event EventHandler<TargetPanelByEventArgs> ResetAllABP;
    }

    /// <summary>
    /// Allows for communication out to an actual comm server
    /// </summary>
    public interface IWebServerLink
    {
        /// <summary>
        /// Requests the database connected count from an outside comm server
        /// </summary>
        void RequestConnectedPanelStatus(IAdminSession session);

        void GetPanelTime(IAdminSession session, string macAddress);

        void UpdatePanel(ITenantConfig session, int customerId, string macAddress, PanelTableVersionInfo tableInfo);

        void DisconnectPanel(IAdminSession session, string macAddress);

        void ResetAllAPB(IAdminSession session, string macAddress);

        void PlacePanelIntoFirmwareUpdateMode(IAdminSession session, string macAddress);

        /// <summary>
        /// Dictionary keys are panel MAC addresses and values are the indexes of doors on that
        /// panel, so one call can target several panels at once.
        /// </summary>
        void SetCrisisModeOnDoors(IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac, SecurityLevel crisisLevel);

        /// <summary>
        /// minutes is nullable and only has meaning together with the override type.
        /// </summary>
        void OverrideDoors(IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac, DoorTimeZoneMode mode,
            OverrideTypes overrideType, int? minutes);

        void OverrideRelays(IAdminSession session, Dictionary<string, List<int>> relaysByPanelMac,
            RelayOverrideType overrideType);

        void OverrideInputs(IAdminSession session, Dictionary<string, List<int>> inputsByPanelMac, InputOverrideType overrideType);

        void ResumeOverriddenDoors(IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac);

        void PulseDoors(IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac);

        void GetAperioFirmwareVersion(IAdminSession session, string macAddress, int doorId);

        void ResetAperioDevice(IAdminSession session, string macAddress, int doorId);

        void OverrideFloors(IAdminSession session, Dictionary<string, List<int>> floorsByPanelMac, FloorTimeZoneMode floorTimeZoneMode,
            OverrideTypes overrideTypes, int? minutes);
        /// <summary>
        /// Released a floor from a temporary state
        /// </summary>
        /// <param name="session"></param>
        /// <param name="floorsByPanelMac"></param>
        void ResumeOverriddenFloors(IAdminSession session, Dictionary<string, List<int>> floorsByPanelMac);
    }
}

namespace ProtectorNet.CameraIntegration
{
    public interface ICameraFromIntegrator
    {
        /// <summary>
        /// The unique ID of this camera (used to detect duplicate cameras)
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// The ame of the camera
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// E.G. Analog, IP, etc
        /// </summary>
        string CameraType { get; }

        /// <summary>
        /// Has the camera been found before?
        /// 
        /// This is used to determine if this camera has been connected before
        /// should it be removed from the system.
        /// </summary>
        string ConnectionState { get; }

        string SiteName { get; set; }

        /// <summary>
        /// A URI to the camera site (will be in a link)
        /// </summary>
        string SiteUri { get; set; }

        /// <summary>
        /// List of the presets for this camera
        /// </summary>
        string PresetList { get; set; }

        string Resolution { get; set; }
    }
}
