/*
 * Implements the comm server's data access against each tenant's database with Dapper, plus one
 * Entity Framework query. Most lookups are read-through: they build a string key from the
 * arguments and return the cached entry on a hit. On a miss they open a connection through
 * TenantDBHelpers, run a TOP 1 query, cache a non-null row for three minutes and return it.
 * FindCard builds on FindUser, FindPanelByMac on FindPanelModelById and FindSite, and IsRegistered
 * on FindPanelByMac. Notification writes, panel updates, crisis-level names, email settings and
 * the APB check go to the database on every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using log4net;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ServiceStack.CacheAccess;
using ServiceStack.OrmLite;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Each method opens and disposes its own connection, so the instance keeps no per-call state
    /// beyond the shared cache client.
    /// </summary>
    public class PanelDataManagerV1 : IPanelDataManager
    {
        /// <summary>
        /// Row shape for the recipient query. Dapper fills both properties from the
        /// NotificationType and EmailAddress column aliases.
        /// </summary>
        internal class EmailRecepient
        {
            internal NotificationType NotificationType { get; set; }
            internal string EmailAddress { get; set; }
        }

        /// <summary>
        /// Shared by every lookup. Most calls pass the session along with the key, while
        /// FindPanelByMac and ClearCacheEntry use the key-only forms.
        /// </summary>
        private ITenantCacheClient cacheClient = IOC.R<ITenantCacheClient>(true);
        /// <summary>
        /// Three minutes, so a changed database row can still be served from the cache until its
        /// entry expires.
        /// </summary>
        private readonly TimeSpan EXPIRE_VALUES_IN = new TimeSpan(0, 3, 0);
        /// <summary>
        /// The logger is registered under the interface type, not under this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof (IPanelDataManager));

        /// <summary>
        /// Counts camera associations for one door. It returns the count, device type 'Door', the
        /// door id and the time zone of the door's integrator. The inner joins drop every row when
        /// the door has no association or no integrator, which yields null.
        /// </summary>
        public async Task<ICameraDeviceReturn> HasCameraForDoor(ITenantConfig session ,int doorId)
        {
            // Each of the four camera lookups uses its own key prefix, so a door and an elevator
            // with the same id never share an entry.
            var uniqueKey = "Comm::CameraIntegration::Door::" + doorId;

            var cachedResult = cacheClient.Get<CameraDeviceReturn>(session , uniqueKey);

            // Only a non-null entry counts as a hit; anything else falls through to the database.
            if (cachedResult != null)
                return cachedResult;

            // The using block disposes the connection after the awaited query completes, on either
            // return path.
            using (IDbConnection db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // The door id fixes both the door and its integrator, so GROUP BY yields at most
                // one group, and count(*) counts its association rows.
                var result = await db.QueryAsync<CameraDeviceReturn>(@"SELECT TOP 1
	                                                                                count(*) as CameraCount,
	                                                                                'Door' as DeviceType,
	                                                                                d.Id as DeviceId,
	                                                                                ci.TimeZone as TimeZone
                                                                                FROM 
	                                                                                dbo.CameraAssociations AS ca INNER JOIN
	                                                                                dbo.Doors AS d ON d.Id = ca.DoorId INNER JOIN
	                                                                                dbo.CameraIntegrators AS ci ON ci.Id = d.CameraIntegratorId
                                                                                WHERE 
	                                                                                ca.DoorId = @DoorId
                                                                                GROUP BY 
	                                                                                d.Id, ci.TimeZone" , new
                                                                                {
                                                                                    DoorId = doorId
                                                                                });

                var finalResult = result.FirstOrDefault();

                // Set is called even when finalResult is null, unlike the Find methods below,
                // which store only rows that were found.
                cacheClient.Set(session , uniqueKey , finalResult , EXPIRE_VALUES_IN);

                return finalResult;
            }
        }

        /// <summary>
        /// Works the same as HasCameraForDoor for elevators: associations match on ElevatorId, and
        /// the time zone comes from the elevator's integrator.
        /// </summary>
        public async Task<ICameraDeviceReturn> HasCameraForElevator(ITenantConfig session , int elevatorId)
        {
            var uniqueKey = "Comm::CameraIntegration::Elevator::" + elevatorId;

            var cachedResult = cacheClient.Get<CameraDeviceReturn>(session , uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (IDbConnection db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<CameraDeviceReturn>(@"SELECT TOP 1
	                                                                                count(*) AS CameraCount,
	                                                                                'Elevator' AS DeviceType,
	                                                                                e.Id AS DeviceId,
	                                                                                ci.TimeZone AS TimeZone
                                                                                FROM 
	                                                                                dbo.CameraAssociations AS ca INNER JOIN
	                                                                                dbo.Elevators AS e ON e.Id = ca.ElevatorId INNER JOIN
	                                                                                dbo.CameraIntegrators AS ci ON ci.Id = e.CameraIntegratorId
                                                                                WHERE 
	                                                                                ca.ElevatorId = @ElevatorId
                                                                                GROUP BY 
	                                                                                e.Id, ci.TimeZone " , new
                                                                                {
                                                                                    ElevatorId = elevatorId
                                                                                });

                // The elevator id fixes the group and the integrator, so at most one row comes
                // back.
                var finalResult = result.FirstOrDefault();

                cacheClient.Set(session , uniqueKey , finalResult , EXPIRE_VALUES_IN);

                return finalResult;
            }
        }

        /// <summary>
        /// A floor has no associations of its own. The query reaches the floor's parent elevator
        /// through ParentlId and counts that elevator's associations. The result therefore names
        /// the elevator, with device type 'Elevator', rather than the floor.
        /// </summary>
        public async Task<ICameraDeviceReturn> HasCameraForFloor(ITenantConfig session , int floorId)
        {
            var uniqueKey = "Comm::CameraIntegration::Floor::" + floorId;

            var cachedResult = cacheClient.Get<CameraDeviceReturn>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (IDbConnection db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<CameraDeviceReturn>(@"SELECT TOP 1
	                                                                                count(ca.Id) AS CameraCount,
                                                                                    'Elevator' AS DeviceType,
                                                                                    ca.ElevatorId AS DeviceId,
	                                                                                ci.TimeZone AS TimeZone

                                                                                FROM
	                                                                                dbo.CameraAssociations AS ca INNER JOIN 
	                                                                                dbo.Floors AS f ON f.ParentlId = ca.ElevatorId INNER JOIN
	                                                                                dbo.Elevators AS e ON e.Id = f.ParentlId INNER JOIN
	                                                                                dbo.CameraIntegrators AS ci ON ci.Id = e.CameraIntegratorId

                                                                                WHERE
	                                                                                f.id = @FloorId
                                              
                                                                                GROUP BY
	                                                                                ca.ElevatorId, ci.TimeZone" , new
                                                                                {
                                                                                    FloorId = floorId
                                                                                });

                // A floor id has one parent elevator, so at most one group is returned.
                var finalResult = result.FirstOrDefault();

                cacheClient.Set(session , uniqueKey , finalResult , EXPIRE_VALUES_IN);

                return finalResult;
            }
        }

        /// <summary>
        /// A reader can belong to an elevator, or be a door's inside or outside reader, and the
        /// query left-joins both. When an elevator matched it reports 'Elevator' with the elevator
        /// id; otherwise it reports 'Door' with the door id. Rows are grouped per door, elevator
        /// and time zone, and TOP 1 takes one group when the reader matches several.
        /// </summary>
        public async Task<ICameraDeviceReturn> HasCameraForReader(ITenantConfig session, int readerId)
        {
            var uniqueKey = "Comm::CameraIntegration::Reader::" + readerId;

            var cachedResult = cacheClient.Get<CameraDeviceReturn>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (IDbConnection db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<CameraDeviceReturn>(@"SELECT TOP 1
	                                                                                count(*) AS CameraCount,
	                                                                                CASE WHEN e.Id IS NOT NULL THEN 'Elevator' ELSE 'Door' END AS DeviceType,
	                                                                                CASE WHEN e.Id IS NOT NULL THEN e.Id ELSE d.Id END AS DeviceId,
	                                                                                ci.TimeZone AS TimeZone
                                                                                FROM 
	                                                                                dbo.CameraAssociations AS ca LEFT JOIN
	                                                                                dbo.Doors AS d ON d.id = ca.DoorId LEFT JOIN
	                                                                                dbo.Elevators AS e ON e.id = ca.ElevatorId INNER JOIN
	                                                                                dbo.Readers AS r ON e.ReaderId = r.id or d.InsideReaderId = r.Id OR d.OutsideReaderId = r.id INNER JOIN
	                                                                                dbo.CameraIntegrators AS ci ON (ci.Id = d.CameraIntegratorId OR ci.Id = e.CameraIntegratorId) 
                                                                                WHERE 
	                                                                                r.id = @ReaderId
                                                                                GROUP BY 
	                                                                                d.Id,
	                                                                                e.Id,
	                                                                                ci.TimeZone
                                                                                " , new
                {
                    ReaderId = readerId
                });

                // FirstOrDefault yields null when no door or elevator with a camera integrator
                // uses this reader.
                var finalResult = result.FirstOrDefault();

                cacheClient.Set(session , uniqueKey , finalResult , EXPIRE_VALUES_IN);

                return finalResult;
            }
        }

        /// <summary>
        /// Finds a live card by site code and card number. On a database miss nothing is cached and
        /// null is returned.
        /// </summary>
        public async Task<Card> FindCard(ITenantConfig session, int siteCode, int cardNum , bool includeUser = false)
        {
            // The key has no includeUser part. On a hit the user is loaded again when includeUser
            // is set.
            var uniqueKey = "Comm::Card::" + siteCode + "::" + cardNum;

            var cachedResult = cacheClient.Get<Card>(session, uniqueKey);

            if (cachedResult != null)
            {
                if (includeUser && cachedResult.UserId.HasValue)
                    cachedResult.User = await FindUser(session , cachedResult.UserId.Value);

                return cachedResult;
            }

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // Only cards with DeletedOn null match, and TOP 1 picks one row if several live
                // cards share these numbers.
                IEnumerable <Card> result = await db.QueryAsync<Card>("SELECT TOP 1 * From Cards WHERE DeletedOn is null and CardNumber = @CardNumber and SiteCode = @SiteCode", new
                {
                    SiteCode = siteCode,
                    CardNumber = cardNum
                });

                var card = result.FirstOrDefault();

                if(card != null)
                {
                    // The card is cached before any user is attached. With includeUser false, it
                    // is returned without its User filled.
                    cacheClient.Set(session, uniqueKey, card, EXPIRE_VALUES_IN);

                    if (includeUser)
                    {
                        if(card.UserId.HasValue)
                            card.User = await FindUser(session , card.UserId.Value);
                    }
                }

                return card;
            }
        }

        /// <summary>
        /// Finds a live area by site id and area number. Example key: site 5 with area 2 gives
        /// "Comm::Site::5Area::2".
        /// </summary>
        public async Task<Area> FindArea(ITenantConfig session , int siteId , int areaNum)
        {
            var uniqueKey = "Comm::Site::" + siteId+"Area::"+areaNum;

            var cachedResult = cacheClient.Get<Area>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using(var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<Area>(@"Select TOP 1 * from Areas WHERE DeletedOn is null and AreaNumber = @AreaNumber and SiteId = @SiteId" , new {
                    AreaNumber = areaNum,
                    SiteId = siteId
                });

                var area = result.FirstOrDefault();

                if(area != null)
                    cacheClient.Set(session , uniqueKey , area , EXPIRE_VALUES_IN);

                return area;
            }
        }

        /// <summary>
        /// Finds a live site by id; FindPanelByMac uses it to fill a panel's Site.
        /// </summary>
        public async Task<Site> FindSite(ITenantConfig session, int siteId)
        {
            var uniqueKey = "Comm::Site::" + siteId;

            var cachedResult = cacheClient.Get<Site>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using(var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<Site>(@"Select TOP 1 * from Sites WHERE DeletedOn is null and id = @SiteId" , new {
                    SiteId = siteId
                });

                var site = result.FirstOrDefault();

                if (site != null)
                {
                    cacheClient.Set(session, uniqueKey, site, EXPIRE_VALUES_IN);
                }

                return site;
            }
        }

        /// <summary>
        /// Returns every live card of the user, or an empty list when there are none.
        /// </summary>
        public async Task<List<Card>> FindCardsForUser(ITenantConfig session, int userId)
        {
            var uniqueKey = "Comm::User::" + userId + "::Cards";

            var cachedResult = cacheClient.Get<List<Card>>(session, uniqueKey);

            if (cachedResult != null)
            {
                return cachedResult;
            }

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // The query has no TOP, so all matching rows come back.
                IEnumerable<Card> result = await db.QueryAsync<Card>(@"SELECT 
                                                                    * 
                                                                    FROM
                                                                        Cards
                                                                    WHERE
                                                                        DeletedOn is null and UserId = @UserId" , new {
                                                                            UserId = userId
                });

                var cards = result.ToList();

                // ToList never returns null, so an empty list is cached as well.
                if (cards != null)
                {
                    cacheClient.Set(session, uniqueKey, cards, EXPIRE_VALUES_IN);
                }

                return cards;
            }
        }

        /// <summary>
        /// Finds a live user by id; FindCard uses it to attach a card's owner.
        /// </summary>
        public async Task<User> FindUser(ITenantConfig session , int userId)
        {
            var uniqueKey = "Comm::User::" + userId;

            var cachedResult = cacheClient.Get<User>(session, uniqueKey);

            if (cachedResult != null)
            {
                return cachedResult;
            }

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                IEnumerable<User> result = await db.QueryAsync<User>(@"SELECT TOP 1
                                                * 
                                                FROM
                                                    Users
                                                WHERE
                                                    DeletedOn is null and Id = @UserId" , new {
                                                        UserId = userId
                });

                var user = result.FirstOrDefault();

                if (user != null)
                {
                    cacheClient.Set(session, uniqueKey, user, EXPIRE_VALUES_IN);
                }

                return user;
            }
        }

        /// <summary>
        /// Looks up, without caching, the name of the numbered security level for the customer that
        /// owns the panel. Returns null when the panel is deleted or its customer has no such
        /// level.
        /// </summary>
        public async Task<string> FindNameOfCrisisLevel(ITenantConfig session , int panelId , int level)
        {
            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // The join runs panel to customer to security levels, so level numbers belong to
                // the customer rather than the panel.
                IEnumerable<string> name = await db.QueryAsync<string>(@"SELECT TOP 1 sl.Name from 
	                                                dbo.HardwarePanels AS dp INNER JOIN 
	                                                Customers AS c on c.Id = dp.CustomerId  INNER JOIN
	                                                SecurityLevels AS sl on sl.CustomerId = c.Id
                                                WHERE
	                                                dp.DeletedOn is null and dp.Id = @PanelId and sl.Level = @Level" , new {
                                                    PanelId = panelId,
                                                    Level = level
                                                });

                return name.FirstOrDefault();
            }
        }

        /// <summary>
        /// Keyed by panel and index; the row is matched on IndexOnPanel and ParentPanelId only.
        /// </summary>
        public async Task<PanelRelayConfiguration> FindRelay(ITenantConfig session, int panelId, int relayIndex)
        {
            var uniqueKey = "Comm::Relay::" + panelId + "::" + relayIndex;

            var cachedResult = cacheClient.Get<PanelRelayConfiguration>(session , uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using(var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<PanelRelayConfiguration>(@"SELECT TOP 1 * FROM PanelRelayConfigurations WHERE IndexOnPanel = @IndexOnPanel and ParentPanelId=@PanelId" , new {
                    IndexOnPanel = relayIndex,
                    PanelId = panelId
                });

                var panelRelay = result.FirstOrDefault();

                if(panelRelay != null)
                    cacheClient.Set(session , uniqueKey , panelRelay , EXPIRE_VALUES_IN);

                return panelRelay;
            }
        }

        /// <summary>
        /// Lists a panel's live unmanaged doors, each with its input's index on the panel
        /// (PanelIndex) and its input configuration id. Doors of several kinds share one table, so
        /// the Discriminator value selects unmanaged doors. The inner join drops doors that have no
        /// matching input configuration. The unsigned id is cast to int for the query parameter,
        /// while the cache key uses its unsigned text.
        /// </summary>
        public async Task<IEnumerable<UnmanagedDoorWithPanelConfig>> FindUnmanagedDoorsForPanel(ITenantConfig session , uint panelId)
        {
            var uniqueKey = "Comm::UnmanagedDoor::ForPanel::" + panelId;

            var cachedResult = cacheClient.Get<IEnumerable<UnmanagedDoorWithPanelConfig>>(session , uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using(var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<UnmanagedDoorWithPanelConfig>(@"
                                    SELECT 
	                                    um.Id, 
	                                    um.Name, 
	                                    um.Description, 
	                                    um.DeletedOn, 
	                                    um.TimeStamp, 
	                                    um.CameraIntegratorId, 
	                                    um.ParentPanelId, 
	                                    um.CustomerId, 
	                                    um.InputId,
	                                    pic.IndexOnPanel as PanelIndex,
	                                    pic.Id as AssociatedInputId
	
                                    FROM 
	                                    Doors as um INNER JOIN
	                                    PanelInputConfigurations AS pic ON pic.Id = um.InputId

                                    WHERE 
	                                    um.DeletedOn is null and um.ParentPanelId = @PanelId and um.Discriminator = 'UnmanagedDoor'" , new {
                                        PanelId = (int)panelId
                                    });

                // ToList never returns null, so the list is cached even when it is empty.
                var unmanagedDoors = result.ToList();
                if (unmanagedDoors != null)
                    cacheClient.Set<IEnumerable<UnmanagedDoorWithPanelConfig>>(session , uniqueKey , unmanagedDoors , EXPIRE_VALUES_IN);

                return unmanagedDoors;
            }
        }

        /// <summary>
        /// Keyed by the input configuration's id, and the key is built before any query, so
        /// inputConfig must not be null.
        /// </summary>
        public async Task<UnmanagedDoor> FindUnmanagedDoorForInput(ITenantConfig session, PanelInputConfiguration inputConfig)
        {
            var uniqueKey = "Comm::UnmanagedDoor::ForInput::" + inputConfig.Id;

            var cachedResult = cacheClient.Get<UnmanagedDoor>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // Matches the live unmanaged door wired to this input; the Discriminator keeps
                // other door kinds out.
                var result = await db.QueryAsync<UnmanagedDoor>(@"SELECT TOP 1 * FROM Doors WHERE DeletedOn is null and InputId = @InputId and Discriminator = 'UnmanagedDoor'" , new {
                    InputId = inputConfig.Id
                });

                var unmanagedDoor = result.FirstOrDefault();

                if (unmanagedDoor != null)
                    cacheClient.Set(session, uniqueKey, unmanagedDoor, EXPIRE_VALUES_IN);

                return unmanagedDoor;
            }
        }

        /// <summary>
        /// Finds the input configuration at an index on a panel, matched on IndexOnPanel and
        /// ParentPanelId only.
        /// </summary>
        public async Task<PanelInputConfiguration> FindInput(ITenantConfig session, int panelId, int inputIndex)
        {
            var uniqueKey = "Comm::Input::" + panelId + "::" + inputIndex;

            var cachedResult = cacheClient.Get<PanelInputConfiguration>(session , uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using(var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<PanelInputConfiguration>(@"SELECT TOP 1 * FROM PanelInputConfigurations WHERE IndexOnPanel = @IndexOnPanel and ParentPanelId=@PanelId" , new {
                    IndexOnPanel = inputIndex,
                    PanelId = panelId
                });

                var panelInput = result.FirstOrDefault();

                if (panelInput != null)
                    cacheClient.Set(session , uniqueKey , panelInput , EXPIRE_VALUES_IN);

                return panelInput;
            }
        }

        /// <summary>
        /// Finds a live reader by id.
        /// </summary>
        public async Task<Reader> FindReader(ITenantConfig session, int readerId)
        {
            var uniqueKey = "Comm::Reader::" + readerId;

            var cachedResult = cacheClient.Get<Reader>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<Reader>(@"SELECT TOP 1 * From Readers Where Id = @ReaderId and DeletedOn is null" , new
                {
                    ReaderId = readerId
                });

                var doorReader = result.FirstOrDefault();

                if (doorReader != null)
                    cacheClient.Set(session, uniqueKey, doorReader, EXPIRE_VALUES_IN);

                return doorReader;
            }
        }

        /// <summary>
        /// Finds the live door on the panel that uses this reader on either side, as inside or
        /// outside reader. The key combines the panel and reader ids.
        /// </summary>
        public async Task<Door> FindDoorByReader(ITenantConfig session, int panelId, int readerId)
        {
            var uniqueKey = "Comm::DoorByReader::" + panelId + "::" + readerId;

            var cachedResult = cacheClient.Get<Door>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // TOP 1 returns one door if the reader is assigned to more than one live door on
                // the panel.
                var result = await db.QueryAsync<Door>(@"Select TOP 1 * from Doors WHERE (InsideReaderId = @ReaderId or OutsideReaderId = @ReaderId) and ParentPanelId = @PanelId and DeletedOn is null" , new {
                                        ReaderId = readerId,
                                        PanelId = panelId
                                    });
                var door = result.FirstOrDefault();

                if (door != null)
                    cacheClient.Set(session, uniqueKey, door, EXPIRE_VALUES_IN);

                return door;
            }
        }

        /// <summary>
        /// Finds the live door at a position on the panel. Its key prefix differs from
        /// FindDoorByReader's, so the two never share entries.
        /// </summary>
        public async Task<Door> FindDoor(ITenantConfig session, int panelId, int indexOnPanel)
        {
            var uniqueKey = "Comm::Door::" + panelId + "::" + indexOnPanel;

            var cachedResult = cacheClient.Get<Door>(session , uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using(var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<Door>(@"Select TOP 1 * from Doors WHERE IndexOnPanel = @IndexOnPanel and ParentPanelId = @PanelId and DeletedOn is null" , new {
                    IndexOnPanel = indexOnPanel,
                    PanelId = panelId
                });

                var door = result.FirstOrDefault();

                if (door != null)
                    cacheClient.Set(session, uniqueKey, door, EXPIRE_VALUES_IN);

                return door;
            }
        }

        /// <summary>
        /// Finds a customer by id; the query has no DeletedOn condition.
        /// </summary>
        public async Task<Customer> FindCustomer(ITenantConfig session, int customerId)
        {
            var uniqueKey = "Comm::Customer::" + customerId;

            var cachedResult = cacheClient.Get<Customer>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using(var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<Customer>(@"Select Top 1 * from Customers where Id = @Id" , new {
                    Id = customerId
                });

                var customer = result.FirstOrDefault();

                if (customer != null)
                    cacheClient.Set(session, uniqueKey, customer, EXPIRE_VALUES_IN);

                return customer;
            }
        }

        /// <summary>
        /// Finds a live panel by id. It returns only this row, without the PanelModel and Site that
        /// FindPanelByMac attaches.
        /// </summary>
        public async Task<HardwarePanel> FindPanel(ITenantConfig session, int panelId)
        {
            var uniqueKey = "Comm::Panel::" + panelId;

            var cachedResult = cacheClient.Get<HardwarePanel>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<HardwarePanel>(@"SELECT TOP 1 * From HardwarePanels Where Id = @PanelId and DeletedOn is null" , new {
                    PanelId = panelId
                });

                var panel = result.FirstOrDefault();
                if (panel != null)
                {
                    cacheClient.Set(session, uniqueKey, panel, EXPIRE_VALUES_IN);
                }

                return panel;
            }
        }

        /// <summary>
        /// Inserts each notification as its own row. StoreTimeUTC is stamped with the insert time,
        /// and customer and partition come from the arguments. Inserts run one at a time on one
        /// connection with no transaction in this method. If one fails, the error is logged and
        /// rethrown: earlier rows stay written and later ones are never attempted.
        /// </summary>
        public async Task WriteNotifications(ITenantConfig config , int customerId, int partitionId ,IEnumerable<INotification> notifications)
        {
            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), config))
            {
                // A null entry in the sequence is skipped and the loop carries on.
                foreach (var notification in notifications)
                {
                    if (notification != null)
                    {
                        try
                        {
                            // Parameter names such as CategoryValue, ComponentValue, LevelValue
                            // and NotificationIdentifierValue differ from their column names. The
                            // VALUES list pairs each one with its column, so the column list, the
                            // VALUES list and this object must be edited together.
                            await db.ExecuteAsync(@"INSERT INTO Notifications 
                                        (Actor1Id,Actor1Type,Actor2Id,Actor2Type,Actor3Id,Actor3Type,Actor4Id,Actor4Type,Actor5Id,Actor5Type,Category,Component,CustomerId,Data1,Data2,Data3,Data4,Data5,Level,LocalTime,Message,NotificationIdentifier,PanelEvent,PanelEventType,PartitionId,SourceId,SourceType,StoreTimeUTC,Title,UtcTime,CameraAssociationTime,CameraAssociationDevice) 
                                  VALUES(@Actor1Id,@Actor1Type,@Actor2Id,@Actor2Type,@Actor3Id,@Actor3Type,@Actor4Id,@Actor4Type,@Actor5Id,@Actor5Type,@CategoryValue,@ComponentValue,@CustomerId,@Data1,@Data2,@Data3,@Data4,@Data5,@LevelValue,@LocalTime,@Message,@NotificationIdentifierValue,@PanelEvent,@PanelEventType,@PartitionId,@SourceId,@SourceType,@StoreTimeUTC,@Title,@UtcTime,@CameraAssociationTime,@CameraAssociationDevice)" ,
                                new
                                {
                                    CategoryValue = notification.Category,
                                    Actor1Id = notification.Actor1Id,
                                    Actor1Type = notification.Actor1Type,
                                    Actor2Id = notification.Actor2Id,
                                    Actor2Type = notification.Actor2Type,
                                    Actor3Id = notification.Actor3Id,
                                    Actor3Type = notification.Actor3Type,
                                    Actor4Id = notification.Actor4Id,
                                    Actor4Type = notification.Actor4Type,
                                    Actor5Id = notification.Actor5Id,
                                    Actor5Type = notification.Actor5Type,
                                    ComponentValue = notification.Component,
                                    CustomerId = customerId,
                                    Data1 = notification.Data1,
                                    Data2 = notification.Data2,
                                    Data3 = notification.Data3,
                                    Data4 = notification.Data4,
                                    Data5 = notification.Data5,
                                    LevelValue = notification.Level,
                                    LocalTime = notification.LocalTime,
                                    Message = notification.Message,
                                    NotificationIdentifierValue = notification.NotificationIdentifier,
                                    PanelEvent = notification.PanelEvent,
                                    PanelEventType = notification.PanelEventType,
                                    PartitionId = partitionId,
                                    SourceId = notification.SourceId,
                                    SourceType = notification.SourceType,
                                    StoreTimeUTC = DateTime.UtcNow,
                                    Title = notification.Title,
                                    UtcTime = notification.UtcTime,
                                    
                                    CameraAssociationTime = notification.CameraAssociationTime,
                                    CameraAssociationDevice = notification.CameraAssociationDevice
                                });
                        }
                        catch (Exception ex)
                        {
                            // Logged here and rethrown unchanged, so the caller still sees the
                            // failure.
                            log.Error(ex);
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same insert as the other overload, but reads CustomerId and PartitionId from
        /// the panel session.
        /// </summary>
        public async Task WriteNotifications(IPanelSession session, IEnumerable<INotification> notifications)
        {
            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                foreach (var notification in notifications)
                {
                    if (notification != null)
                    {
                        try
                        {
                            await db.ExecuteAsync(@"INSERT INTO Notifications 
                                        (Actor1Id,Actor1Type,Actor2Id,Actor2Type,Actor3Id,Actor3Type,Actor4Id,Actor4Type,Actor5Id,Actor5Type,Category,Component,CustomerId,Data1,Data2,Data3,Data4,Data5,Level,LocalTime,Message,NotificationIdentifier,PanelEvent,PanelEventType,PartitionId,SourceId,SourceType,StoreTimeUTC,Title,UtcTime,CameraAssociationTime,CameraAssociationDevice) 
                                  VALUES(@Actor1Id,@Actor1Type,@Actor2Id,@Actor2Type,@Actor3Id,@Actor3Type,@Actor4Id,@Actor4Type,@Actor5Id,@Actor5Type,@CategoryValue,@ComponentValue,@CustomerId,@Data1,@Data2,@Data3,@Data4,@Data5,@LevelValue,@LocalTime,@Message,@NotificationIdentifierValue,@PanelEvent,@PanelEventType,@PartitionId,@SourceId,@SourceType,@StoreTimeUTC,@Title,@UtcTime,@CameraAssociationTime,@CameraAssociationDevice)" ,
                                new
                                {
                                    CategoryValue = notification.Category ,
                                    Actor1Id = notification.Actor1Id ,
                                    Actor1Type = notification.Actor1Type,
                                    Actor2Id = notification.Actor2Id,
                                    Actor2Type = notification.Actor2Type,
                                    Actor3Id = notification.Actor3Id,
                                    Actor3Type = notification.Actor3Type,
                                    Actor4Id = notification.Actor4Id,
                                    Actor4Type = notification.Actor4Type,
                                    Actor5Id = notification.Actor5Id,
                                    Actor5Type = notification.Actor5Type,
                                    ComponentValue = notification.Component,
                                    CustomerId = session.CustomerId,
                                    Data1 = notification.Data1,
                                    Data2 = notification.Data2,
                                    Data3 = notification.Data3,
                                    Data4 = notification.Data4,
                                    Data5 = notification.Data5,
                                    LevelValue = notification.Level,
                                    LocalTime = notification.LocalTime,
                                    Message = notification.Message,
                                    NotificationIdentifierValue =  notification.NotificationIdentifier,
                                    PanelEvent = notification.PanelEvent,
                                    PanelEventType = notification.PanelEventType,
                                    PartitionId = session.PartitionId,
                                    SourceId = notification.SourceId,
                                    SourceType = notification.SourceType,
                                    StoreTimeUTC = DateTime.UtcNow,
                                    Title = notification.Title,
                                    UtcTime = notification.UtcTime ,
                                 
                                    CameraAssociationTime = notification.CameraAssociationTime,
                                    CameraAssociationDevice = notification.CameraAssociationDevice
                                });
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when a live panel has this MAC. It skips loading the site and, through
        /// FindPanelByMac's defaults, may answer from the cache.
        /// </summary>
        public async Task<bool> IsRegistered(ITenantConfig session, string macAddress)
        {
            var panel = await FindPanelByMac(session, macAddress, false, false);

            return panel != null;
        }

        /// <summary>
        /// Finds the first panel model without integrated motion for a device type.
        /// </summary>
        public async Task<PanelModel> FindPanelModelByFirmwareType(ITenantConfig session, FirmwareVersion.FirmwareDeviceType deviceType)
        {
            // The key holds the enum's name text, for example "Comm::PanelModel::H16", while
            // FindPanelModelById puts a number after the same prefix.
            var uniqueKey = "Comm::PanelModel::" + deviceType;

            var cachedResult = cacheClient.Get<PanelModel>(session, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var cmd = db.CreateCommand();

                // The enum is converted through byte to int, so the query receives its numeric
                // value; OC16, for example, sends 5.
                var deviceTypeInt = (byte)deviceType;
                var result = await db.QueryAsync<PanelModel>("SELECT TOP 1 * FROM PanelModels Where HasIntegratedMotion = 0 and FirmwareDeviceType = @FirmwareDeviceType" , new
                {
                    FirmwareDeviceType = (int)deviceTypeInt
                });
                // Null results are not cached, so a device type with no matching model queries the
                // database on every call.
                var panelModel = result.FirstOrDefault();
                if(panelModel != null)
                    cacheClient.Set(session , uniqueKey , panelModel , EXPIRE_VALUES_IN);

                return panelModel;
            }
        }

        /// <summary>
        /// Finds a panel model by id, including models with integrated motion.
        /// </summary>
        public async Task<PanelModel> FindPanelModelById(ITenantConfig session, int modelId)
        {
            var uniqueKey = "Comm::PanelModel::" + modelId;

            var cachedResult = cacheClient.Get<PanelModel>(session, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                db.CreateCommand();

                var result = await db.QueryAsync<PanelModel>("SELECT TOP 1 * FROM PanelModels Where Id = @Id" , new {
                    Id = modelId
                });

                var panelModel = result.FirstOrDefault();
                if(panelModel != null)
                    cacheClient.Set(session , uniqueKey , panelModel , EXPIRE_VALUES_IN);

                return panelModel;
            }
        }

        /// <summary>
        /// Finds a panel by MAC address and attaches its PanelModel, plus its Site when includeSite
        /// is true.
        /// </summary>
        public async Task<HardwarePanel> FindPanelByMac(ITenantConfig session, string macAddress , bool includeSite = true , bool includeDeleted = false , bool skipCache = false)
        {
            var uniqueKey = "Comm::Panel::" + macAddress;

            // The entry keeps the bare MAC key, which ClearCacheEntry removes, and records the
            // tenant it was read for, so a hit for another tenant is ignored. skipCache forces a
            // database read but still refreshes the entry.
            var tenantId = session != null && session.Tenant != null ? session.Tenant.Id : Guid.Empty;
            var cachedEntry = skipCache ? null : cacheClient.Get<Tuple<Guid, HardwarePanel>>(uniqueKey);
            // Example: an entry stored for tenant T1 and read with a session for tenant T2 gives
            // cachedResult null. T2's row is then read from the database and overwrites the shared
            // entry.
            var cachedResult = cachedEntry != null && cachedEntry.Item1 == tenantId ? cachedEntry.Item2 : null;

            if (cachedResult != null)
            {
                // On a hit, Site and PanelModel are fetched again through their own cached lookups
                // and assigned to the cached panel before it is returned.
                if (includeSite)
                    cachedResult.Site = await FindSite(session , cachedResult.SiteId);

                // PanelModel is reassigned on every hit, whatever includeSite says.
                cachedResult.PanelModel = await FindPanelModelById(session, cachedResult.PanelModelId);

                return cachedResult;
            }
            
            using(var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                string sql;

                // includeDeleted drops the DeletedOn condition, so a soft-deleted panel can be
                // returned and then cached.
                if (includeDeleted)
                {
                    sql = "SELECT TOP 1 * FROM HardwarePanels WHERE LOWER(PanelMacAddress) = @PanelMacAddress";
                }
                else
                {
                    sql = "SELECT TOP 1 * FROM HardwarePanels WHERE LOWER(PanelMacAddress) = @PanelMacAddress AND DeletedOn is null";
                }
                // The argument is lowered here and the column is lowered in SQL, so "0A" and "0a"
                // find the same row. The cache key keeps the argument's original case, so those
                // two spellings use different entries.
                var result = await db.QueryAsync<HardwarePanel>(sql , new {
                    PanelMacAddress = macAddress.ToLower()});
                
                var panel = result.FirstOrDefault();

                if (panel != null)
                {
                    // The model is always loaded; the site is loaded only when asked for.
                    panel.PanelModel = await FindPanelModelById(session, panel.PanelModelId);
                    
                    if (includeSite)
                        panel.Site = await FindSite(session , panel.SiteId);


                    // Only a found panel is cached, so a MAC with no match queries the database on
                    // every call.
                    cacheClient.Set(uniqueKey, Tuple.Create(tenantId, panel), EXPIRE_VALUES_IN);
                }

                // Null when no panel matches. On a database read with includeSite false, Site is
                // left unfilled.
                return panel;
            }
        }
        
        /// <summary>
        /// Returns, for each requested notification type, the email addresses of administrators who
        /// chose email for it. Types that nobody selected are absent from the map rather than
        /// mapped to empty lists.
        /// </summary>
        public async Task<Dictionary<NotificationType, List<string>>> GetRecipientsForNotificationTypes(ITenantConfig tenant, int partitionId , List<NotificationType> notificationTypes)
        {
            // An empty request returns an empty map without opening a connection.
            if (notificationTypes.Count == 0)
            {
                return new Dictionary<NotificationType, List<string>>();
            }

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), tenant))
            {
                // An administrator qualifies as a system admin of the partition's customer, or
                // through any privilege row for this partition. The outer WHERE removes deleted
                // administrators. Although NotificationSettings is left-joined, the IN condition
                // drops rows with no setting. Dapper expands the list of type numbers into the IN
                // clause.
                var result = await db.QueryAsync<EmailRecepient>(@"SELECT 
	                                                                DISTINCT n.NotificationType as NotificationType, a.Username as EmailAddress

                                                                FROM 
	                                                                dbo.Partitions AS p INNER JOIN
	                                                                dbo.Administrators AS a ON (a.DeletedOn is null and (a.SystemAdmin = 1 and a.CustomerId = p.CustomerId) or 
                                                                                                                        (SELECT COUNT(*) FROM dbo.AdministratorPartitionPrivileges where AdministratorId = a.Id and PartitionId = @PartitionId ) > 0) LEFT JOIN
	                                                                dbo.NotificationSettings AS n ON n.AdministratorId = a.Id AND n.ShouldEmail = 1

                                                                WHERE a.DeletedOn is null and p.Id = @PartitionId and n.NotificationType IN @NotificationTypes", new
                                                                {
                                                                    PartitionId = partitionId,
                                                                    NotificationTypes = notificationTypes.Select(type => (int)type).ToList()
                                                                });

                // Materialised once, so the grouping loop reads the rows in memory.
                var recipientsList = result.ToList();
                var recipients = new Dictionary<NotificationType, List<string>>();

                // Groups rows by type, and DISTINCT in the query keeps a type and address pair
                // from appearing twice. Example: rows (A, x), (A, y) and (B, x) give A with [x, y]
                // and B with [x].
                foreach (var recipient in recipientsList)
                {
                    // Creates the list the first time a type appears.
                    if (!recipients.Keys.Contains(recipient.NotificationType))
                    {
                        recipients[recipient.NotificationType] = new List<string>();
                    }

                    recipients[recipient.NotificationType].Add(recipient.EmailAddress);
                }

                return recipients;
            }
        }

        /// <summary>
        /// Returns the customer's first email configuration that has a host address set, or null.
        /// The result is not cached.
        /// </summary>
        public async Task<EmailConfiguration> GetEmailConfiguration(ITenantConfig tenant , int customerId)
        {
            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), tenant))
            {
                var result = await db.QueryAsync<EmailConfiguration>(@"SELECT TOP 1 * FROM EmailConfigurations Where CustomerId = @CustomerId AND HostAddress is not null" , new {
                    CustomerId = customerId
                });

                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// Finds the live floor, on a live elevator of a live panel, whose expander and relay match
        /// a flat relay index.
        /// </summary>
        public async Task<Floor> FindFloor(ITenantConfig session, int panelId, int relayIndex)
        {
            var uniqueKey = "Floor::" + panelId + "::" + relayIndex;

            var cachedResult = cacheClient.Get<Floor>(session , uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // The flat zero-based index becomes a one-based expander and a one-based relay
                // within it, eight relays per expander. Index 10 gives expander 2, relay 3; index
                // 7 gives expander 1, relay 8.
                var expander = (relayIndex/8) + 1;
                var relay = (relayIndex%8) + 1;

                // Deleted floors, elevators and panels are all excluded, and only the first match
                // is returned.
                var result = await db.QueryAsync<Floor>(@"SELECT TOP 1 f.*
                                            FROM
                                                dbo.Floors as f INNER JOIN
                                                dbo.Elevators as e ON e.Id = f.ParentlId INNER JOIN
                                                dbo.HardwarePanels as p ON p.Id = e.ParentPanelId

                                            WHERE
                                                e.DeletedOn is null and f.deletedOn is null and p.deletedon is null and p.Id = @panelId and f.ExpanderIndex = @expanderIndex and f.RelayIndex = @relayIndex
                                          " , new {
                                              panelId = panelId,
                                              expanderIndex = expander,
                                              relayIndex = relay
                                          });
                var floor = result.FirstOrDefault();

                if (floor != null)
                    cacheClient.Set(session , uniqueKey , floor , EXPIRE_VALUES_IN);

                return floor;
            }
        }

        /// <summary>
        /// Uncached Entity Framework query that is true only when the id belongs to a door panel
        /// with at least one door that has EnableAPB set.
        /// </summary>
        public async Task<bool> HasDoorsSupportingAPB(ITenantConfig session, int panelId)
        {
            using (var db = new MainDatabaseContext(session, -1))
            {
                // Runs as one database query: Where filters on the id and the door condition, and
                // AnyAsync only asks whether such a row exists.
                return await db.Panels.OfType<DoorPanel>().Where(a => a.Id == panelId && a.Doors.OfType<Door>().Where(b => b.EnableAPB).Any()).AnyAsync();
            }
        }

        /// <summary>
        /// Uses the same floor match as FindFloor but returns the floor's elevator, cached under
        /// its own key. Index 10 again maps to expander 2, relay 3.
        /// </summary>
        public async Task<Elevator> FindElevator(ITenantConfig session, int panelId, int relayIndex)
        {
            var uniqueKey = "Elevator::" + panelId + "::" + relayIndex;

            var cachedResult = cacheClient.Get<Elevator>(session, uniqueKey);
            if (cachedResult != null)
                return cachedResult;
            
            using (var db =  TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var expander = (relayIndex / 8) + 1;
                var relay = (relayIndex % 8) + 1;

                // Built from the same joins as FindFloor, so the floor itself must be live for its
                // elevator to be found.
                var result = await db.QueryAsync<Elevator>(@"SELECT TOP 1 e.*
                                            FROM
                                                dbo.Floors as f INNER JOIN
                                                dbo.Elevators as e ON e.Id = f.ParentlId INNER JOIN
                                                dbo.HardwarePanels as p ON p.Id = e.ParentPanelId

                                            WHERE
                                                e.DeletedOn is null and f.deletedOn is null and p.deletedon is null and p.Id = @panelId and f.ExpanderIndex = @expanderIndex and f.RelayIndex = @relayIndex
                                          " , new
                                          {
                                              panelId = panelId,
                                              expanderIndex = expander,
                                              relayIndex = relay
                                          });
                var elevator = result.FirstOrDefault();

                if (elevator != null)
                    cacheClient.Set(session , uniqueKey , elevator , EXPIRE_VALUES_IN);

                return elevator;
            }
        }

        /// <summary>
        /// Finds the live elevator on the panel whose ReaderId matches, keyed by panel and reader.
        /// </summary>
        public async Task<Elevator> FindElevatorByReader(ITenantConfig session, int panelId, int readerId)
        {
            var uniqueKey = "ElevatorForReader::" + panelId + "::" + readerId;

            var cachedResult = cacheClient.Get<Elevator>(session, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                var result = await db.QueryAsync<Elevator>(@"SELECT TOP 1 e.*
                                            FROM
                                                dbo.Elevators as e INNER JOIN
                                                dbo.HardwarePanels as p ON p.Id = e.ParentPanelId

                                            WHERE
                                                e.DeletedOn is null and p.Id = @panelId and e.ReaderId = @ReaderId
                                          " , new
                {
                    panelId = panelId,
                    ReaderId = readerId
                });

                var elevator = result.FirstOrDefault();

                if (elevator != null)
                    cacheClient.Set(session, uniqueKey, elevator, EXPIRE_VALUES_IN);

                return elevator;
            }
        }

        /// <summary>
        /// Removes the entry stored under exactly this name through the plain cache interface, with
        /// no tenant. It fits keys stored without a session, such as FindPanelByMac's
        /// "Comm::Panel::" plus the MAC.
        /// </summary>
        public void ClearCacheEntry(string name)
        {
            ((ICacheClient)cacheClient).Remove(name);
        }

        /// <summary>
        /// Records the firmware text, out-of-date flag, UTC connect time and IP on the panel row.
        /// The stored time is the moment of this update.
        /// </summary>
        public async Task UpdatePanelConnectionInfo(IPanelSession session ,  int panelId, DateTime connectTime, FirmwareVersion firmwareVersion, bool firmwareOutOfDate, string ipAddress)
        {
            // When the connection has an accepting socket, its remote endpoint text is cut at the
            // first ':' to drop the port. Otherwise the reported ipAddress is used, so the two
            // compare equal.
            var socketIpAddress = session.ReceiveArgs.AcceptSocket != null ? session.ReceiveArgs.AcceptSocket.RemoteEndPoint.ToString().Split(':').First() : ipAddress;

            // Defaults to the reported address, and is replaced below only when the socket address
            // differs.
            var updatedIpAddress = ipAddress;

            // Differing addresses are both kept: a reported X and a socket Y give "X / Y".
            if (socketIpAddress != ipAddress)
            {
                updatedIpAddress = ipAddress + " / " + socketIpAddress;
            }

            // The update runs on the tenant database chosen by the panel session.
            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // The firmware column receives FirmwareVersion.ToString, for example "1.2.3
                // (Master) (H16)".
                await db.ExecuteAsync("Update HardwarePanels set LastFirmwareVersion=@LastFirmwareVersion,LastConnectDate=@LastConnectDate,FirmwareOutOfDate=@FirmwareOutOfDate,LastKnownIPAddress=@LastKnownIPAddress where Id = @Id" , new {
                    LastFirmwareVersion = firmwareVersion.ToString(),
                    LastConnectDate = DateTime.UtcNow,
                    FirmwareOutOfDate = firmwareOutOfDate,
                    LastKnownIPAddress = updatedIpAddress,
                    Id = panelId
                });
            }
        }

        /// <summary>
        /// Writes the key as given onto the panel row. The cache is not touched here, so cached
        /// panel lookups keep the row they stored until it expires or is removed.
        /// </summary>
        public async Task UpdateAESKey(ITenantConfig session ,  int panelId , string key)
        {
            using (var db = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // Only AesKey changes, and the row is matched by Id with no deletion check.
                await db.ExecuteAsync("Update HardwarePanels set AesKey=@AesKey where Id = @Id" , new
                {
                    AesKey = key,
                    Id = panelId
                });
            }
        }

        /// <summary>
        /// Builds a DBNotification with the same fields as the insert in WriteNotifications except
        /// LocalTime, stamping StoreTimeUTC with the time of the call.
        /// </summary>
        private DBNotification FormatNotification(int customerId, int partitionId, INotification notification)
        {
            return new DBNotification
            {
                PartitionId = partitionId,
                Actor1Id = notification.Actor1Id,
                Actor1Type = notification.Actor1Type,
                Actor2Id = notification.Actor2Id,
                Actor2Type = notification.Actor2Type,
                Actor3Id = notification.Actor3Id,
                Actor3Type = notification.Actor3Type,
                Actor4Id = notification.Actor4Id,
                Actor4Type = notification.Actor4Type,
                Actor5Id = notification.Actor5Id,
                Actor5Type = notification.Actor5Type,
                Category = notification.Category,
                Component = notification.Component,
                Level = notification.Level,
                Message = notification.Message,
                NotificationIdentifier = notification.NotificationIdentifier,
                PanelEvent = notification.PanelEvent,
                PanelEventType = notification.PanelEventType,
                SourceId = notification.SourceId,
                SourceType = notification.SourceType,
                StoreTimeUTC = DateTime.UtcNow,
                Title = notification.Title,
                UtcTime = notification.UtcTime,
                CustomerId = customerId,
                Data1 = notification.Data1,
                Data2 = notification.Data2,
                Data3 = notification.Data3,
                Data4 = notification.Data4,
                Data5 = notification.Data5,
                CameraAssociationTime = notification.CameraAssociationTime,
                CameraAssociationDevice = notification.CameraAssociationDevice
            };
        }
    }
}
