/*
 * Looks up the devices, triggers, action plans, users and related records that linking actions
 * need from one tenant's database. The cached lookups (email configuration, devices, panels,
 * crisis level) build a string key and ask the tenant cache client first. On a miss they reload
 * the tenant configuration, open a connection through TenantDBHelpers and run a Dapper query.
 * Trigger, action plan and customer lookups skip the cache and query with Dapper against the
 * ITenantConfig passed in. User, area, site and panel methods use an Entity Framework
 * MainDatabaseContext built from the context's tenant, and all of them except UserInGroup limit
 * results to the context's partition.
 */
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading.Tasks;
using Dapper;

namespace ProtectorNet.Linking.Server
{
    /// <summary>
    /// This class provides the lookup and caching layer for commonly referenced
    /// entities in the actions.
    /// </summary>
    public class LinkingDataManager : ILinkingDataManager
    {
        #region Members
        /// <summary>
        /// These three services are resolved once per instance and shared by every call:
        /// multiTenantConfigurationManager feeds LoadConfiguration, connectionFactory opens every
        /// Dapper connection, and cacheClient answers the cached lookups before any query runs.
        /// </summary>
        IMultiTenantConfigurationManager multiTenantConfigurationManager = IOC.R<IMultiTenantConfigurationManager>(false);
        IDbConnectionFactory connectionFactory = IOC.R<ServiceStack.OrmLite.IDbConnectionFactory>(false);
        ITenantCacheClient cacheClient = IOC.R<ITenantCacheClient>(false);
        #endregion

        #region Device Data (and associated helpers)

        public async Task<EmailConfiguration> FindEmailConfiguration(IActionContext context)
        {
            // The key is the same constant for every partition. The query takes the first email
            // configuration row whose HostAddress is set and yields null when no row has one.
            string cacheKey = "EmailConfig";
            EmailConfiguration retVal = await CacheOrQuerySingle<EmailConfiguration>(
                context, 
                cacheKey, 
                "SELECT * FROM EmailConfigurations WHERE HostAddress is not null",
                null);

            return retVal;
        }

        public async Task<DeviceAssociationInfo> FindDoor(IActionContext context, int doorId)
        {
            // Keys carry both the partition and the id, so the same door id in two partitions gets
            // two entries; for example, partition 3 and door 17 give Linking:Door:3:17.
            string cacheKey = string.Format("Linking:Door:{0}:{1}", context.PartitionId, doorId);

            // A door is found only if neither the door nor its panel is soft-deleted and the panel
            // belongs to the context's partition. The door's IndexOnPanel becomes DeviceIndex.
            var retVal = await CacheOrQuerySingle<DeviceAssociationInfo>(context, cacheKey,
                @"SELECT 
	                d.Id AS DeviceId,
	                d.Name AS DeviceName,
	                d.IndexOnPanel AS DeviceIndex,
	                p.PanelMacAddress AS PanelMacAddress,
	                p.Id AS PanelId,
                    p.PartitionId AS PartitionId

                FROM
	                Doors AS d INNER JOIN
	                HardwarePanels AS p ON p.Id = d.ParentPanelId

                WHERE
	                p.DeletedOn is null AND d.DeletedOn is null AND p.PartitionId = @PartitionId AND
	                d.Id = @DoorId",
            new
            {
                DoorId = doorId,
                PartitionId = context.PartitionId
            });

            return retVal;
        }

        public async Task<IEnumerable<HardwarePanel>> FindPanelsByPartition(IActionContext context)
        {
            // For example, partition 5 gives Linking:PanelsByPart:5. The result holds every
            // non-deleted panel of that partition. On the database path it is an empty list rather
            // than null when there are none.
            string cacheKey = string.Format("Linking:PanelsByPart:{0}", context.PartitionId);

            var retVal = await CacheOrQueryMultiple<HardwarePanel>(context, cacheKey,
                @"SELECT * FROM HardwarePanels Where DeletedOn is null and PartitionId = @PartitionId",
            new
            {
                PartitionId = context.PartitionId
            });

            return retVal;
        }

        public async Task<DeviceAssociationInfo> FindFloor(IActionContext context, int floorId)
        {
            string cacheKey = string.Format("Linking:Floor:{0}:{1}", context.PartitionId, floorId);

            // A floor reaches its panel through its elevator, so the floor, the elevator and the
            // panel must all be undeleted. DeviceIndex is derived from one-based indexes with
            // eight relays per expander: ExpanderIndex 2 and RelayIndex 3 give (2-1)*8 + (3-1) =
            // 10, and expander 1 with relay 1 gives 0.
            var retVal = await CacheOrQuerySingle<DeviceAssociationInfo>(context, cacheKey,
                @"SELECT 
	                f.Id AS DeviceId,
	                f.Name AS DeviceName,
	                ((f.ExpanderIndex-1) * 8) + (f.RelayIndex-1) AS DeviceIndex,
	                p.PanelMacAddress AS PanelMacAddress,
	                p.Id AS PanelId,
                    p.PartitionId as PartitionId

                FROM
	                Floors AS f INNER JOIN 
					Elevators AS e ON e.Id = f.ParentlId INNER JOIN
	                HardwarePanels AS p ON p.Id = e.ParentPanelId

                WHERE
	                p.DeletedOn is null AND f.DeletedOn is null AND e.DeletedOn is null AND p.PartitionId = @PartitionId AND
	                f.Id = @FloorId",
            new
            {
                FloorId = floorId,
                PartitionId = context.PartitionId
            });

            return retVal;
        }

        public async Task<DeviceAssociationInfo> FindInput(IActionContext context, int inputId)
        {
            string cacheKey = string.Format("Linking:Input:{0}:{1}", context.PartitionId, inputId);

            // Inputs are filtered on DefaultInputUsage instead of a DeletedOn column; only the
            // panel's DeletedOn is checked.
            var retVal = await CacheOrQuerySingle<DeviceAssociationInfo>(context, cacheKey,
                @"SELECT 
	                i.Id AS DeviceId,
	                i.Name AS DeviceName,
	                i.IndexOnPanel AS DeviceIndex,
	                p.PanelMacAddress AS PanelMacAddress,
	                p.Id AS PanelId,
                    p.PartitionId as PartitionId

                FROM
	                PanelInputConfigurations AS i INNER JOIN
	                HardwarePanels AS p ON p.Id = i.ParentPanelId

                WHERE
	                p.DeletedOn is null AND i.DefaultInputUsage != 15 AND p.PartitionId = @PartitionId AND
	                i.Id = @InputId",
            new
            {
                InputId = inputId,
                PartitionId = context.PartitionId
            });

            return retVal;
        }

        public async Task<DeviceAssociationInfo> FindOutput(IActionContext context, int outputId)
        {
            string cacheKey = string.Format("Linking:Output:{0}:{1}", context.PartitionId, outputId);

            // This has the same shape as FindInput, with relay configurations standing for outputs
            // and DefaultRelayUsage as the filter.
            var retVal = await CacheOrQuerySingle<DeviceAssociationInfo>(context, cacheKey,
                @"SELECT 
	                o.Id AS DeviceId,
	                o.Name AS DeviceName,
	                o.IndexOnPanel AS DeviceIndex,
	                p.PanelMacAddress AS PanelMacAddress,
	                p.Id AS PanelId,
                    p.PartitionId as PartitionId

                FROM
	                PanelRelayConfigurations AS o INNER JOIN
	                HardwarePanels AS p ON p.Id = o.ParentPanelId

                WHERE
	                p.DeletedOn is null AND o.DefaultRelayUsage != 15 AND p.PartitionId = @PartitionId AND
	                o.Id = @OutputId",
            new
            {
                OutputId = outputId,
                PartitionId = context.PartitionId
            });

            return retVal;
        }

        public async Task<DeviceAssociationInfo> FindReader(IActionContext context, int readerId)
        {
            string cacheKey = string.Format("Linking:Reader:{0}:{1}", context.PartitionId, readerId);

            // Readers follow the door pattern: the reader and its panel must both be undeleted,
            // the panel must be in the context's partition, and IndexOnPanel becomes DeviceIndex.
            var retVal = await CacheOrQuerySingle<DeviceAssociationInfo>(context, cacheKey,
                @"SELECT 
	                r.Id AS DeviceId,
	                r.Name AS DeviceName,
	                r.IndexOnPanel AS DeviceIndex,
	                p.PanelMacAddress AS PanelMacAddress,
	                p.Id AS PanelId,
                    p.PartitionId as PartitionId

                FROM
	                Readers AS r INNER JOIN
	                HardwarePanels AS p ON p.Id = r.ParentPanelId

                WHERE
	                p.DeletedOn is null AND r.DeletedOn is null AND p.PartitionId = @PartitionId AND
	                r.Id = @ReaderId",
            new
            {
                ReaderId = readerId,
                PartitionId = context.PartitionId
            });

            return retVal;
        }

        public async Task<SecurityLevel> FindCrisisLevel(IActionContext context, int id)
        {
            // Unlike the device keys, this key and the query use only the id, so one cached
            // security level serves every partition of the tenant; for example, id 2 gives
            // Linking:CrisisLevel:2.
            string cacheKey = string.Format("Linking:CrisisLevel:{0}", id);

            var retVal = await CacheOrQuerySingle<SecurityLevel>(context, cacheKey,
                @"SELECT 
                    *
                  FROM
                    SecurityLevels
                  WHERE
                    id = @Id",
            new
            {
                Id = id
            });

            return retVal;
        }

        #endregion

        #region Triggers (and associated helpers)
        /// <summary>
        /// Returns the enabled triggers of one type in a partition without matching a site or
        /// device. FindUserDbTriggers is the caller.
        /// </summary>
        private async Task<IEnumerable<ActionPlanTrigger>> FindTriggers(ITenantConfig mtc, int partitionId, ProtectorNet.Db.TriggerType deviceType)
        {
            string sql = @"SELECT * 
                                                    FROM 
	                                                    ActionPlanTriggers 
                                                    WHERE 
                                                        Disabled = 0 and
	                                                    TriggerType = @DeviceType and PartitionId = @PartitionId";

            // Passing the enum through its name and Enum.Parse yields the member's integer value,
            // which is what the TriggerType column is compared with.
            using (IDbConnection dbConnection = TenantDBHelpers.Open(this.connectionFactory, mtc))
                return await dbConnection.QueryAsync<ActionPlanTrigger>(sql, new { PartitionId = partitionId, DeviceType = (int)Enum.Parse(typeof(ProtectorNet.Db.TriggerType), deviceType.ToString()) });
        }

        private async Task<IEnumerable<ActionPlanTrigger>> FindTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId, ProtectorNet.Db.TriggerType deviceType)
        {
            // A null SiteId or DeviceId on a trigger acts as a wildcard. With siteId 4 and
            // deviceId 9, a trigger with SiteId null and DeviceId 9 matches, and so does one with
            // SiteId 4 and DeviceId null, while one with SiteId 5 does not.
            string sql = @"SELECT 
	                                                    * 
                                                    FROM 
	                                                    ActionPlanTriggers 
	
                                                    WHERE 
	                                                    (SiteId = @SiteId or SiteId is null) and 
	                                                    (DeviceId = @Deviceid or DeviceId is null) and 
                                                        Disabled = 0 and
	                                                    TriggerType = @DeviceType and PartitionId = @PartitionId";

            using (IDbConnection dbConnection = TenantDBHelpers.Open(this.connectionFactory, mtc))
                return await dbConnection.QueryAsync<ActionPlanTrigger>(sql, new
                {
                    PartitionId = partitionId,
                    SiteId = siteId,
                    PanelId = panelId,
                    Deviceid = deviceId,
                    DeviceType = (int)Enum.Parse(typeof(ProtectorNet.Db.TriggerType), deviceType.ToString())
                });
        }

        public async Task<ActionPlan> FindActionPlan(ITenantConfig mtc, int id)
        {
            // TOP 1 together with FirstOrDefault gives null when the plan does not exist or has
            // been soft-deleted.
            string sql = @"SELECT TOP 1 * From ActionPlans Where Id = @Id and DeletedOn is null";
            using (IDbConnection dbConnection = TenantDBHelpers.Open(this.connectionFactory, mtc))
                return (await dbConnection.QueryAsync<ActionPlan>(sql, new { Id = id })).FirstOrDefault();
        }

        public async Task<Customer> FindCustomer(ITenantConfig mtc, int id)
        {
            // Customers are looked up by id alone, with no DeletedOn condition.
            string sql = @"SELECT TOP 1 * From Customers Where Id = @Id";
            using (IDbConnection dbConnection = TenantDBHelpers.Open(this.connectionFactory, mtc))
                return (await dbConnection.QueryAsync<Customer>(sql, new { Id = id })).FirstOrDefault();
        }

        /// <summary>
        /// The typed trigger wrappers differ only in the TriggerType they pass to FindTriggers.
        /// UserDb goes to the overload without site and device matching.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindUserDbTriggers(ITenantConfig mtc, int partitionId)
        {
            return await this.FindTriggers(mtc, partitionId, ProtectorNet.Db.TriggerType.UserDb);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindFloorTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await this.FindTriggers(mtc, partitionId, siteId, panelId, deviceId, ProtectorNet.Db.TriggerType.Floor);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindInputTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await this.FindTriggers(mtc, partitionId, siteId, panelId, deviceId, ProtectorNet.Db.TriggerType.Input);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindOutputTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await this.FindTriggers(mtc, partitionId, siteId, panelId, deviceId, ProtectorNet.Db.TriggerType.Output);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindDoorTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await this.FindTriggers(mtc, partitionId, siteId, panelId, deviceId, ProtectorNet.Db.TriggerType.Door);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindReaderTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await this.FindTriggers(mtc, partitionId, siteId, panelId, deviceId, ProtectorNet.Db.TriggerType.Reader);
        }

        /// <summary>
        /// Panel triggers pass panelId as the device id as well, so a panel trigger's DeviceId is
        /// matched against the panel's own id.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindPanelTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId)
        {
            return await this.FindTriggers(mtc, partitionId, siteId, panelId, panelId, ProtectorNet.Db.TriggerType.Panel);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindLoginTriggers(ITenantConfig mtc, bool sysAdmin, List<int> partitionIds)
        {
            // With @SysAdmin set to 1 the partition condition is true for every row, so system
            // administrators get login triggers from all partitions. Otherwise Dapper expands the
            // partition list into one parameter per element for the IN clause.
            string sql = @"SELECT 
	                                                    * 
                                                    FROM 
	                                                    ActionPlanTriggers
                                                    WHERE 
                                                        Disabled = 0 and
	                                                    TriggerType = @TriggerType and 
                                                        (@SysAdmin = 1 or PartitionId IN @Partitions)";

            using (IDbConnection dbConnection = TenantDBHelpers.Open(this.connectionFactory, mtc))
            {
                return await dbConnection.QueryAsync<ActionPlanTrigger>(sql, new { SysAdmin = sysAdmin ? 1 : 0, Partitions = partitionIds, TriggerType = (int)TriggerType.Login });
            }
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindTimerTriggers(ITenantConfig mtc)
        {
            // Timer triggers are read across all partitions of the tenant, and rows without a
            // StartTime are left out.
            string sql = @"SELECT * FROM ActionPlanTriggers WHERE Disabled = 0 and TriggerType = @TriggerType and StartTime is not null";

            using (IDbConnection dbConnection = TenantDBHelpers.Open(this.connectionFactory, mtc))
                return await dbConnection.QueryAsync<ActionPlanTrigger>(sql, new { TriggerType = (int)TriggerType.Timer });
        }

        #endregion

        #region Helpers (Generic entities)
        /// <summary>
        /// This is the shared read path for the single-row cached lookups. A cache hit returns at
        /// once without opening a connection. A miss loads the tenant configuration and returns the
        /// first row of the query, or default(T) when no row matches.
        /// </summary>
        private async Task<T> CacheOrQuerySingle<T>(IActionContext context, string cacheKey, string query, object queryParams = null)
        {
            // Check the cache first, otherwise query the database
            var possibleCached = cacheClient.Get<T>(context.Tenant, cacheKey);   
            if (possibleCached != null)
            {
                return possibleCached;
            }

            // The connection is opened for this query only and is disposed when the using
            // statement ends, after the awaited rows have been read.
            using (IDbConnection dbConnection = TenantDBHelpers.Open(this.connectionFactory, LoadConfiguration(context).AsTenantConfig()))
                return (await dbConnection.QueryAsync<T>(query, queryParams)).FirstOrDefault();
        }

        /// <summary>
        /// This follows the same flow as CacheOrQuerySingle but looks up and returns a whole result
        /// set under the key.
        /// </summary>
        private async Task<IEnumerable<T>> CacheOrQueryMultiple<T>(IActionContext context, string cacheKey, string query, object queryParams = null)
        {
            // Check the cache first, otherwise query the database
            var possibleCached = cacheClient.Get<IEnumerable<T>>(context.Tenant, cacheKey);
            if (possibleCached != null)
            {
                return possibleCached;
            }

            // ToList copies the rows into a List before the connection is disposed, so callers get
            // a finished list, which is empty when nothing matches.
            using (IDbConnection dbConnection = TenantDBHelpers.Open(this.connectionFactory, LoadConfiguration(context).AsTenantConfig()))
                return (await dbConnection.QueryAsync<T>(query, queryParams)).ToList<T>();
        }

        /// <summary>
        /// The returned item's AsTenantConfig is what both cached helpers hand to
        /// TenantDBHelpers.Open.
        /// </summary>
        private MultiTenantConfigurationItem LoadConfiguration(IActionContext context)
        {
            // The tenant configuration is reloaded on every database miss. It is found by the
            // context's tenant id; the single tenant (Guid.Empty), which MultiTenant.config does
            // not list, is the context's own, built from the MainDatabaseContext connection string.
            return multiTenantConfigurationManager.LoadConfiguration().GetTenantConfig(context.Tenant.Tenant.Id) ?? context.Tenant.Tenant;
        }

        private string GetConnectionString(IActionContext context)
        {
            // This overload goes through the reloaded tenant configuration, so it sees the same
            // connection string that the cached helpers use on a miss.
            return LoadConfiguration(context).ConnectionString;
        }
        private string GetConnectionString(ITenantConfig mtc)
        {
            // A null tenant config means the main database, whose connection string is read by
            // name from the application's connection strings.
            if (mtc == null)
                return System.Configuration.ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString;
            return mtc.Tenant.ConnectionString;
        }
        #endregion

        /// <summary>
        /// The partition condition goes through the user's Partitions collection, so a user outside
        /// the context's partition yields null just like a missing id.
        /// </summary>
        public async Task<User> FindUser(IActionContext context, int userId, bool includeCards = false)
        {
            using (var db = new MainDatabaseContext(context.Tenant))
            {
                IQueryable<User> query = db.Users
                    .Where(a => a.Id == userId && a.Partitions.Any(b => b.Id == context.PartitionId));
                if (includeCards)
                {
                    // Include eager-loads Cards in the same query, because the context is disposed
                    // before the caller sees the user.
                    query = query.Include("Cards");
                }
                User u = await query
                    .FirstOrDefaultAsync();

                return u;
            }
        }
        public async Task<Area> FindArea(IActionContext context, int areaId)
        {
            using (var db = new MainDatabaseContext(context.Tenant))
            {
                // Areas, sites and panels are matched on both the id and the context's
                // PartitionId, so a row in another partition returns null.
                Area area = await db.Areas.Where(a => a.Id == areaId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
                return area;
            }
        }
        public async Task<Site> FindSite(IActionContext context, int siteId)
        {
            using (var db = new MainDatabaseContext(context.Tenant))
            {
                Site site = await db.Sites.Where(a => a.Id == siteId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
                return site;
            }
        }

        public async Task<HardwarePanel> FindPanel(IActionContext context, int panelId)
        {
            using (var db = new MainDatabaseContext(context.Tenant))
            {
                // Panels here are read through Entity Framework directly and do not pass through
                // the cache that FindPanelsByPartition uses.
                HardwarePanel panel = await db.Panels.Where(a => a.Id == panelId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
                return panel;
            }
        }
        public async Task DisableUser(IActionContext context, int userId)
        {
            using (var db = new MainDatabaseContext(context.Tenant))
            {
                // This uses the same partition-scoped lookup as FindUser. The entity is tracked,
                // so setting Disabled and then calling SaveChangesAsync writes the change.
                User u = await db.Users
                    .Where(a => a.Id == userId && a.Partitions.Any(b => b.Id == context.PartitionId))
                    .FirstOrDefaultAsync();
                // A user that is missing or outside the partition is left unchanged and no error
                // is raised.
                if (u != null)
                {
                    u.Disabled = true;
                    await db.SaveChangesAsync();
                }
            }
        }

        public async Task<bool> UserInGroup(ITenantConfig tenant, int userId, int groupId)
        {
            // This takes an ITenantConfig instead of an action context and matches on user id and
            // group id alone. The result is true when the user exists and has that group in
            // AccessPrivillegeGroups.
            using (var db = new MainDatabaseContext(tenant))
            {
                bool userInGroup = await db.Users.Where(a => 
                    a.Id == userId && a.AccessPrivillegeGroups.Any(b => b.Id == groupId)).AnyAsync();
                return userInGroup;
            }
        }
    }
}
