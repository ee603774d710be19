/*
 * Keeps each user's APB position per site in step across connected panels and the database. UserIn
 * puts each position on a queue, and one background loop started by Start drains it in order. For
 * each position the loop sends it to the site's other APB-capable panels and then stores it.
 * Stored rows are added or updated per user and site, and are removed when the area number is 255
 * or more. SendPositionsToPanel resets a panel and resends its site's stored positions; the clear
 * methods reset panels first and then delete the matching rows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Resources;
using ServiceStack.OrmLite;
using log4net;
using System.Data.Entity;

namespace ProtectorNet.APB
{
    public class APBManager : IAPBManager, IAppComponent
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(APBManager));
        /// <summary>
        /// Used only by SendPositionsToPanel to open the tenant's connection for the Dapper query.
        /// </summary>
        private IDbConnectionFactory connectionFactory = IOC.R<IDbConnectionFactory>();
        private IPanelStateManager panelStateManager = IOC.R<IPanelStateManager>();
        /// <summary>
        /// Shared between UserIn, which adds items, and the loop in Start, which takes them one at
        /// a time, so positions are handled in arrival order.
        /// </summary>
        private BlockingCollection<APBUserPosition> processQueue = new BlockingCollection<APBUserPosition>();
        /// <summary>
        /// Cancelled by Stop only after the queue has drained, which ends the consuming loop.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();


        public bool IsRunning { get; private set; }

        public string Description => WardenResource.ComponentAPBManager;

        public Task Start()
        {
            // A second Start while running logs an error and starts no second consumer.
            if (IsRunning)
            {
                log.Error("APB Manager already running");
                return Task.FromResult(false);
            }

            IsRunning = true;

            // Each item gets its own context for its tenant. Exceptions are logged per item, so
            // one failing item does not end the loop for the rest.
            Task.Run(async () =>
            {
                // this will block until an item is available. Once it is available, no sleeping is done between reads. For each item, send update to all panels and then save to db.

                foreach (var item in processQueue.GetConsumingEnumerable(tokenSource.Token))
                {
                    try
                    {
                        using (var db = new MainDatabaseContext(item.Tenant))
                        {
                            log.DebugFormat("Processing item for user {0} in area {1} in queue", item.UserId, item.AreaNumber);

                            // Drops out-of-order events. If a row stored at 10:07 exists and a
                            // queued item says 10:05, the older item is neither sent nor saved.
                            // Panels are updated before the database is written.
                            if (!NewerEntryExists(db, item))
                            {
                                await SendUserInfoToAllPanelsBySite(item.Tenant, item.SiteId, item.OriginatingPanelId, item);
                                await SetUsersLocationInDB(db, item.SiteId, item);
                            }
                            else
                            {
                                log.WarnFormat("Ignoring APB change for user {0} as newer db entry exists then specified update time {1}", item.UserId, item.UpdatedOn);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
            }, tokenSource.Token);

            return Task.FromResult(false);
        }

        private bool NewerEntryExists(MainDatabaseContext db, APBUserPosition item)
        {
            // The comparison is strict, so an item with the same timestamp as the stored row is
            // processed again.
            return db.APBUserPosition.Where(a => a.UserId == item.UserId && a.SiteId == item.SiteId && a.UpdatedOn > item.UpdatedOn).Any();
        }

        public Task Stop()
        {
            return Task.Run(() =>
            {
                // After CompleteAdding, further UserIn calls are refused by the queue. IsCompleted
                // turns true only once every remaining item has been taken.
                processQueue.CompleteAdding();

                while (!processQueue.IsCompleted)
                {
                    Thread.Sleep(200);
                }

                tokenSource.Cancel(false);
                IsRunning = false;
            });
        }

        public void UserIn(ITenantConfig session, DateTime updateTime, User user, IEnumerable<Card> cards, Site site, Area area)
        {
            // A null site or user is ignored. A null area is allowed and gives a null AreaNumber,
            // but cards must not be null, since it is counted and projected.
            if (site == null || user == null)
                return;

            log.DebugFormat("Received UserIn entry for ({0}) {1} on {2} for area {3} with {4} credentials", user.Id, user.Name, updateTime, area == null ? "Unknown" : area.AreaNumber.ToString(), cards.Count());

            // Add this user to the queue, so it can be processed later
            var queueLength = processQueue.Count;
            // The warning fires from a depth of 6; a depth of 5 or less is only logged at debug
            // level.
            if (queueLength > 5)
            {
                log.WarnFormat("APB Queue depth is {0}, warning triggered after {1}", queueLength, 5);
            }
            else
            {
                log.DebugFormat("APB Queue depth is {0}", queueLength);
            }

            // Cards are reduced to (SiteCode, CardNumber) pairs when queued. ExpiresOn stays null
            // here and is worked out when the row is saved. OriginatingPanelId is 0 for a
            // non-panel session, so the send step then skips no panel.
            processQueue.Add(new APBUserPosition()
            {
                Cards = cards.Select(a => new Tuple<int, int>(a.SiteCode, a.CardNumber)).ToList(),
                AreaId = area?.Id,
                AreaNumber = area?.AreaNumber,
                CustomerId = site.CustomerId,
                ExpiresOn = null,
                SiteId = site.Id,
                UpdatedOn = updateTime,
                UserId = user.Id,
                OriginatingPanelId = session is IPanelSession ? (int)((IPanelSession)session).PanelId : 0,
                Tenant = session
            });
        }

        public async Task SendPositionsToPanel(IPanelSession session)
        {
            // Panels without APB support get neither the reset nor the positions.
            if (!session.SupportsAPB())
                return;

            log.InfoFormat("Sending all user positions to panel {0}", session.MacAddress);

            using (var conn = TenantDBHelpers.Open(connectionFactory, session))
            {
                // First clear all users at the panel, as we're not sure about its state.
                await session.Send(new APBResetAllUsersLocationCommand(session.PanelId));

                // Then jump in and send all users for this site, if they have any.
                var positions = await conn.QueryAsync<APBUserPosition, Card, APBUserPosition>(@"SELECT
	                    pos.*,
	                    crd.*
                    FROM
	                    dbo.APBUserPositions as pos INNER JOIN
	                    dbo.Cards as crd on crd.UserId = pos.UserId
                    WHERE
	                    pos.SiteId = @SiteId", (pos, card) =>
                {
                    // Dapper builds a fresh position object for each joined row, so each result
                    // holds at most one card. A user with three cards yields three positions. The
                    // inner join leaves out users with no cards, and a deleted card gives a
                    // position with an empty card list.
                    if (pos.Cards == null)
                        pos.Cards = new List<Tuple<int, int>>();

                    if (!card.DeletedOn.HasValue)
                        pos.Cards.Add(new Tuple<int, int>(card.SiteCode, card.CardNumber));

                    return pos;
                }, new { SiteId = session.SiteId });

                // The copies carry this panel session as Tenant. A position with no cards adds no
                // locations to the command.
                SendUserInfoToPanel(session, positions.Select(pos => new APBUserPosition()
                {
                    AreaId = pos.AreaId,
                    AreaNumber = pos.AreaNumber,
                    Cards = pos.Cards,
                    CustomerId = pos.CustomerId,
                    ExpiresOn = pos.ExpiresOn,
                    SiteId = pos.SiteId,
                    UpdatedOn = pos.UpdatedOn,
                    UserId = pos.UserId,
                    Tenant = session
                }).ToArray());
            }
        }

        /// <summary>
        /// Only panels connected now are reset; rows for the site are deleted after every matching
        /// panel has been sent the reset.
        /// </summary>
        public async Task ClearUserStatesBySite(ITenantConfig config, int siteId)
        {
            log.InfoFormat("Clearing all UserPositions for site {0}", siteId);

            using (var db = new MainDatabaseContext(config))
            {
                var users = await db.APBUserPosition.Where(a => a.SiteId == siteId).ToListAsync();

                // Clear the users at the panel side
                foreach (var session in await panelStateManager.Connected(config))
                {
                    if (!session.SupportsAPB() || session.SiteId != siteId)
                        continue;

                    await session.Send(new APBResetAllUsersLocationCommand(session.PanelId));
                }

                // Then clear the database
                await db.Database.ExecuteSqlCommandAsync("Delete from APBUserPositions Where SiteId = @p0", siteId);
            }
        }

        public async Task ClearUserStatesByUser(ITenantConfig config, int userId, int? siteId)
        {
            log.InfoFormat("Clearing all user positions for user {0} in site {1}", userId, siteId);

            using (var db = new MainDatabaseContext(config))
            {
                // If no user has this id, customerId is 0, and both the row query and the panel
                // filter then match customer 0.
                var customerId = await db.Users.Where(a => a.Id == userId).Select(a => a.CustomerId).FirstOrDefaultAsync();

                var users = await db.APBUserPosition.Where(a => a.UserId == userId && a.CustomerId == customerId).ToListAsync();
                var card = await db.Cards.Where(a => a.UserId == userId && a.DeletedOn == null).ToListAsync();

                // Clear the users at the panel side
                foreach (var session in await panelStateManager.Connected(config))
                {
                    // Panels are chosen by customer, and a non-null siteId narrows them to that
                    // site. The user's non-deleted cards are sent with area 255 and the current
                    // UTC time, which is the area value SetUsersLocationInDB treats as leaving no
                    // stored row.
                    if (!session.SupportsAPB() || session.CustomerId != customerId)
                        continue;

                    // Skip if a site id is provided and it doesn't match that site
                    if (siteId != null && session.SiteId != siteId)
                        continue;

                    // Clear the card holder
                    await session.Send(new APBSetUsersLocationCommand(session.PanelId, card.Select(a => new APBSetUsersLocationCommand.UserLocation((uint)a.SiteCode, (uint)a.CardNumber, 255, DateTime.UtcNow)).ToArray()));
                }

                // Then clear the database
                if (siteId == null)
                    await db.Database.ExecuteSqlCommandAsync("Delete from APBUserPositions Where UserId = @p0", userId);
                else
                    await db.Database.ExecuteSqlCommandAsync("Delete from APBUserPositions Where UserId = @p0 and SiteId = @p1", userId, siteId.Value);
            }
        }

        public async Task ClearUserStatesByCustomer(ITenantConfig config, int customerId)
        {
            log.InfoFormat("Clearing all UserPositions for customer {0}", customerId);

            using (var db = new MainDatabaseContext(config))
            {
                var users = await db.APBUserPosition.Where(a => a.CustomerId == customerId).ToListAsync();

                // Clear the users at the panel side
                foreach (var session in await panelStateManager.Connected(config))
                {
                    if (!session.SupportsAPB() || session.CustomerId != customerId)
                        continue;

                    await session.Send(new APBResetAllUsersLocationCommand(session.PanelId));
                }

                // Then clear the database
                await db.Database.ExecuteSqlCommandAsync("Delete from APBUserPositions Where CustomerId = @p0", customerId);
            }
        }

        /// <summary>
        /// Sends synchronously from the caller's view; every caller reaches here only for panels
        /// filtered by site or, in SendPositionsToPanel, for the session itself.
        /// </summary>
        private void SendUserInfoToPanel(IPanelSession session, params APBUserPosition[] userPositions)
        {
            if (!session.SupportsAPB())
                return;

            log.DebugFormat("Sending {0} UserPositions to panel {1}", userPositions.Count(), session.MacAddress);
            // Makes one location for each card of each position, with the area number as an
            // unsigned value and the position's UpdatedOn time. Each position therefore needs a
            // non-null AreaNumber.
            var command = new APBSetUsersLocationCommand(session.PanelId, userPositions.SelectMany(up => up.Cards, (up, c) => new APBSetUsersLocationCommand.UserLocation((uint)c.Item1, (uint)c.Item2, (uint)up.AreaNumber.Value, up.UpdatedOn)).ToArray());
            session.Send(command);
        }

        private async Task SendUserInfoToAllPanelsBySite(ITenantConfig config, int siteId, int excludeId, params APBUserPosition[] userPositions)
        {
            log.DebugFormat("Sending {0} UserPositions to all panels belonging to site {1}", userPositions.Count(), siteId);

            // Skips panels without APB support, panels of other sites and the originating panel,
            // so the panel that reported the event is not sent its own update.
            foreach (var session in await panelStateManager.Connected(config))
            {
                if (!session.SupportsAPB())
                    continue;
                if (session.SiteId != siteId)
                    continue;
                if (session.PanelId == excludeId)
                    continue;

                SendUserInfoToPanel(session, userPositions);
            }
        }

        /// <summary>
        /// Returns null when the site does not reset daily; otherwise returns the next reset hour
        /// after the update, in site-local time, as UTC.
        /// </summary>
        private DateTime? GetSiteExpiryTime(Site site, DateTime updateTime)
        {
            if (!site.ResetAPBDaily)
                return null;

            var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
            // updateTime is treated as UTC and shifted into the site's time zone before the reset
            // hour is compared.
            var updateTimeLocal = TimeZoneInfo.ConvertTimeFromUtc(updateTime, timezone);

            var todayExpire = updateTimeLocal.Date.AddHours(site.ResetAPBOnHour);
            var tomorowExpire = updateTimeLocal.Date.AddDays(1).AddHours(site.ResetAPBOnHour);

            // If the update is after the expiry time for today
            if (todayExpire <= updateTimeLocal)
                return TimeZoneInfo.ConvertTimeToUtc(tomorowExpire, timezone);
            else
                return TimeZoneInfo.ConvertTimeToUtc(todayExpire, timezone);
        }

        private async Task SetUsersLocationInDB(MainDatabaseContext db, int siteId, params APBUserPosition[] userPositions)
        {
            var userIds = userPositions.Select(a => a.UserId).ToList();
            // The site is loaded once for every position in the call and is used only to work out
            // expiry times.
            var site = await db.Sites.Where(a => a.Id == siteId).FirstOrDefaultAsync();
            // Existing rows for all listed users at this site are fetched in one query and matched
            // in memory, at most one per user.
            var entries = await db.APBUserPosition.Where(a => a.SiteId == siteId && userIds.Contains(a.UserId)).ToListAsync();

            foreach (var position in userPositions)
            {
                var existingEntry = entries.Where(a => a.UserId == position.UserId).FirstOrDefault();

                if (existingEntry == null)
                {
                    // A new row is added only for an area number below 255; a null area number
                    // fails this comparison, so nothing is stored.
                    if (position.AreaNumber < 255)
                    {
                        var item = new APBUserPosition()
                        {
                            UserId = position.UserId,
                            AreaId = position.AreaId,
                            CustomerId = position.CustomerId,
                            ExpiresOn = GetSiteExpiryTime(site, position.UpdatedOn),
                            SiteId = position.SiteId,
                            UpdatedOn = position.UpdatedOn,
                            AreaNumber = position.AreaNumber,
                            Tenant = position.Tenant
                        };
                        db.APBUserPosition.Add(item);
                    }
                }
                else
                {
                    // An existing row is overwritten for a real area and removed when the area
                    // number is 255 or more or null.
                    if(position.AreaNumber < 255)
                    {
                        existingEntry.UpdatedOn = position.UpdatedOn;
                        existingEntry.AreaId = position.AreaId;
                        existingEntry.CustomerId = position.CustomerId;
                        existingEntry.SiteId = position.SiteId;
                        existingEntry.AreaNumber = position.AreaNumber;
                        existingEntry.ExpiresOn = GetSiteExpiryTime(site, position.UpdatedOn);
                    }
                    else
                    {
                        db.APBUserPosition.Remove(existingEntry);
                    }
                }
            }

            // All adds, updates and removes are committed together in one save.
            await db.SaveChangesAsync();
        }
    }
}
