/*
 * Defines the data-access contract the comm server uses for tenant-scoped lookups. It covers
 * cards, users, sites, areas, doors, readers, inputs, relays, floors, elevators, panels, panel
 * models, camera associations, notification recipients and email settings. It also declares writes
 * for notifications, panel connection details and the panel AES key. Nearly every member takes the
 * tenant configuration or the panel session that selects the database, and PanelDataManagerV1
 * implements it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Db;
using ProtectorNet.Notifications;

namespace ProtectorNet.CommServer
{
    public interface IPanelDataManager
    {
        Task UpdateAESKey(ITenantConfig session ,  int panelId , string key);
        Task<ICameraDeviceReturn> HasCameraForDoor(ITenantConfig session, int doorId);
        Task<ICameraDeviceReturn> HasCameraForElevator(ITenantConfig session , int elevatorId);
        Task<ICameraDeviceReturn> HasCameraForFloor(ITenantConfig session , int floorId);
        Task<ICameraDeviceReturn> HasCameraForReader(ITenantConfig session, int readerId);
        /// <summary>
        /// When includeUser is true, the implementation also fills the card's User through
        /// FindUser.
        /// </summary>
        Task<Card> FindCard(ITenantConfig session, int siteCode, int cardNum , bool includeUser = false);
        Task<Area> FindArea(ITenantConfig session, int siteId, int areaNum);
        Task<Site> FindSite(ITenantConfig session, int siteId);
        Task<List<Card>> FindCardsForUser(ITenantConfig session, int userId);
        Task<User> FindUser(ITenantConfig session, int userId);
        Task<string> FindNameOfCrisisLevel(ITenantConfig session, int panelId, int level);
        Task<PanelRelayConfiguration> FindRelay(ITenantConfig session, int panelId, int relayIndex);
        /// <summary>
        /// The panel id is unsigned here, while the other members take int.
        /// </summary>
        Task<IEnumerable<UnmanagedDoorWithPanelConfig>> FindUnmanagedDoorsForPanel(ITenantConfig session, uint panelId);
        Task<UnmanagedDoor> FindUnmanagedDoorForInput(ITenantConfig session , PanelInputConfiguration inputConfig);
        Task<PanelInputConfiguration> FindInput(ITenantConfig session, int panelId, int inputIndex);
        Task<Reader> FindReader(ITenantConfig session, int readerId);
        Task<Door> FindDoorByReader(ITenantConfig session, int panelId, int readerId);
        Task<Door> FindDoor(ITenantConfig session, int panelId, int indexOnPanel);
        Task<Customer> FindCustomer(ITenantConfig session, int customerId);
        Task<HardwarePanel> FindPanel(ITenantConfig session, int panelId);
        /// <summary>
        /// Two overloads exist: this one takes the customer and partition ids explicitly, and the
        /// other reads them from the panel session.
        /// </summary>
        Task WriteNotifications(ITenantConfig config, int customerId, int partitionId, IEnumerable<INotification> notifications);
        Task WriteNotifications(IPanelSession session, IEnumerable<INotification> notifications);
        Task<bool> IsRegistered(ITenantConfig session, string macAddress);
        Task<PanelModel> FindPanelModelByFirmwareType(ITenantConfig session, FirmwareVersion.FirmwareDeviceType deviceType);
        Task<PanelModel> FindPanelModelById(ITenantConfig session, int modelId);
        /// <summary>
        /// In the implementation, includeSite also loads the site, includeDeleted also matches
        /// soft-deleted panels, and skipCache forces a database read.
        /// </summary>
        Task<HardwarePanel> FindPanelByMac(ITenantConfig session, string macAddress , bool includeSite = true , bool includeDeleted = false , bool skipCache = false);
        Task<Dictionary<NotificationType, List<string>>> GetRecipientsForNotificationTypes(ITenantConfig tenant, int partitionId, List<NotificationType> notificationTypes);
        Task<EmailConfiguration> GetEmailConfiguration(ITenantConfig tenant, int customerId);
        Task<Floor> FindFloor(ITenantConfig session, int panelId, int relayIndex);
        Task<bool> HasDoorsSupportingAPB(ITenantConfig session, int panelId);

        Task<Elevator> FindElevator(ITenantConfig session, int panelId, int relayIndex);
        Task<Elevator> FindElevatorByReader(ITenantConfig session, int panelId, int readerId);

        /// <summary>
        /// Synchronous, and it takes a raw cache key rather than a tenant.
        /// </summary>
        void ClearCacheEntry(string name);

        /// <summary>
        /// Stores the firmware text, the out-of-date flag and the IP address on the panel row.
        /// </summary>
        Task UpdatePanelConnectionInfo(IPanelSession session , int panelId, System.DateTime connectTime, FirmwareVersion firmwareVersion,
            bool firmwareOutOfDate, string ipAddress);
    }
}
