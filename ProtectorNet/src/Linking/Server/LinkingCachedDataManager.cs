/*
 * Caches action plans and the triggers that can start them, so that each lookup reaches the
 * linking data manager only when its key is not already in the tenant cache. Action plans are
 * fetched by id, decrypted when the record carries a salt, parsed from JSON and cached as
 * executable plans. Trigger lookups build a key from the device path and the trigger state, query
 * on a miss, and set any unspecified start and end times to UTC before caching. Each trigger kind
 * has its own cache client, so each ClearAll method flushes only that kind's client for the
 * tenant.
 */
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.Parsers;
using ProtectorNet.Linking.Triggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Server
{
    public class LinkingCachedDataManager : ILinkingCachedDataManager
    {
        public IActionPlanCachedDataManger ActionPlans { get; private set; }
        public IActionTriggerCachedDataManager Triggers { get; private set; }

        public LinkingCachedDataManager()
        {
            // Both nested managers resolve their dependencies from IOC in field initialisers, so
            // the container must be set up before this constructor runs.
            ActionPlans = new ActionPlanCachedDataManager();
            Triggers = new ActionTriggerCachedDataManager();
        }


		public class ActionPlanCachedDataManager : IActionPlanCachedDataManger
		{
			private readonly TimeSpan cacheDuraction = TimeSpan.FromDays(2);

			private ILinkingDataManager dataManager = IOC.R<ILinkingDataManager>(true);
			private ITenantCacheClient cacheManager = IOC.R<ITenantCacheClient>(true);

        public void ClearById(ITenantConfig tenant, int customerId, int id)
        {
			// The key must match the one built in FindById, for example "LCM:::AP:::42" for id 42;
			// customerId takes no part in it.
			var cacheId = string.Format("LCM:::AP:::{0}", id);

				cacheManager.Remove(tenant, cacheId);
			}


			///<exception cref="FailedToGetActionPlanException"></exception>
			///<exception cref="InvalidOperationException"></exception>
			public async Task<IExecutableActionPlan> FindById(ITenantConfig tenant, int id)
			{
				var cacheId = string.Format("LCM:::AP:::{0}", id);

				var cached = cacheManager.Get<IExecutableActionPlan>(tenant, cacheId);
				// A hit returns at once, with no database or decryption work.
				if (cached != null) return cached;


				var result = await dataManager.FindActionPlan(tenant, id);

				// A missing plan returns null and nothing is cached, so every later call for that
				// id queries the database again.
				if (result != null)
				{
					try
					{
						// An empty Contents is thrown here and then wrapped by the catch below, so
						// callers see FailedToGetActionPlanException, not
						// InvalidOperationException.
						if (string.IsNullOrEmpty(result.Contents))
							throw new InvalidOperationException("no actions defined within plan");

						// The customer is fetched even when the plan is not salted, although its
						// key is read only for decryption.
						var customer = await dataManager.FindCustomer(tenant, result.CustomerId);

						// Salt 0 means Contents is parsed as stored; any other salt decrypts with
						// the customer's AKey bytes read as ASCII and the salt in decimal text,
						// e.g. "1234". A null customer makes the AKey read throw, which the catch
						// also wraps.
						if (result.Salt != 0)
						{
							// The decrypted text overwrites Contents on the fetched record, and
							// the parser reads it from there.
							result.Contents = RijndaelEncrypter.Decrypt(result.Contents, System.Text.Encoding.ASCII.GetString(customer.AKey), result.Salt.ToString());
						}
						var plan = new JsonActionPlanParser().Parse(result);


						// The plan is stored only after parsing succeeds, so a plan that fails to
						// decrypt or parse is never cached and is retried on each call.
						cacheManager.Set(tenant, cacheId, plan);

						return plan;
					}
					catch (Exception ex)
					{
						// Every failure after the record is found, whether a customer lookup,
						// decryption, parsing or the cache write, is wrapped with the plan record.
						throw new FailedToGetActionPlanException(result, ex);
					}
				}

				return null;
			}
		}


        public class ActionTriggerCachedDataManager : IActionTriggerCachedDataManager
        {
            private readonly TimeSpan cacheDuraction = TimeSpan.FromDays(30);

            private ILinkingDataManager dataManager = IOC.R<ILinkingDataManager>(true);
            /// <summary>
            /// Each trigger kind gets its own new client rather than the IOC-resolved one, so
            /// flushing one kind does not call FlushAll on any other kind's client.
            /// </summary>
            private ITenantCacheClient readerCacheManager = new TenantCacheClient();
            private ITenantCacheClient doorCacheManager = new TenantCacheClient();
            private ITenantCacheClient floorCacheManager = new TenantCacheClient();
            private ITenantCacheClient inputCacheManager = new TenantCacheClient();
            private ITenantCacheClient outputCacheManager = new TenantCacheClient();
            private ITenantCacheClient panelCacheManager = new TenantCacheClient();
            private ITenantCacheClient userDbCacheManager = new TenantCacheClient();
            private ITenantCacheClient loginCacheManager = new TenantCacheClient();

			public void ClearAllUserDb(ITenantConfig tenant)
			{
				userDbCacheManager.FlushAll(tenant);
			}

            public void ClearAllPanel(ITenantConfig tenant)
            {
				panelCacheManager.FlushAll(tenant);
			}

            public void ClearAllReader(ITenantConfig tenant)
            {
                readerCacheManager.FlushAll(tenant);
            }

            public void ClearAllDoor(ITenantConfig tenant)
            {
                doorCacheManager.FlushAll(tenant);
            }

            public void ClearAllFloor(ITenantConfig tenant)
            {
                floorCacheManager.FlushAll(tenant);
            }

            public void ClearAllInput(ITenantConfig tenant)
            {
                inputCacheManager.FlushAll(tenant);
            }

            public void ClearAllOutput(ITenantConfig tenant)
            {
                outputCacheManager.FlushAll(tenant);
            }

            public void ClearAllLogin(ITenantConfig tenant)
            {
                loginCacheManager.FlushAll(tenant);
            }



            /// <summary>
            /// The state takes part only in the cache key; the query ignores it, so each state gets
            /// its own entry holding the same query result.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> PanelAction(IPanelSession session, PanelTriggers state)
            {
                // For partition 1, site 2, panel 3 this gives "LCM:::APT:::1:::2:::3:::Panel:::"
                // followed by the state's enum name.
                var cacheId = string.Format("LCM:::APT:::{0}:::{1}:::{2}:::Panel:::{3}", session.PartitionId, session.SiteId, session.PanelId, state);
                // The session itself is passed as the tenant for the cache calls.
                var cached = panelCacheManager.Get<IEnumerable<ActionPlanTrigger>>(session, cacheId);


                // A cached empty collection is not null and is returned; only a missing entry
                // causes a query.
                if (cached != null) return cached;

                var results = await dataManager.FindPanelTriggers(session, session.PartitionId, session.SiteId, (int)session.PanelId);
                // Times are normalised before Set, so cached entries and the returned collection
                // both carry UTC kinds.
                ProcessTriggerResults(results);
                panelCacheManager.Set(session, cacheId, results);


                return results;
            }

            public async Task<IEnumerable<ActionPlanTrigger>> ReaderAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, ReaderTriggers state)
            {
                // The key adds the device id after the panel, e.g.
                // "LCM:::APT:::1:::2:::3:::7:::Reader:::" plus the state name.
                var cacheId = string.Format("LCM:::APT:::{0}:::{1}:::{2}:::{3}:::Reader:::{4}", partitionId, siteId, panelId, deviceId, state);
                var cached = readerCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenant, cacheId);

                if (cached != null) return cached;

                
                var results = await dataManager.FindReaderTriggers(tenant, partitionId, siteId, panelId, deviceId);
                ProcessTriggerResults(results);
                readerCacheManager.Set(tenant, cacheId, results);

                
                return results;
            }


            public async Task<IEnumerable<ActionPlanTrigger>> DoorAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, DoorTriggers state)
            {
                var cacheId = string.Format("LCM:::APT:::{0}:::{1}:::{2}:::{3}:::Door:::{4}", partitionId, siteId, panelId, deviceId, state);
                var cached = doorCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenant, cacheId);

				if (cached != null) return cached;


                var results = await dataManager.FindDoorTriggers(tenant, partitionId, siteId, panelId, deviceId);
                ProcessTriggerResults(results);
                doorCacheManager.Set(tenant, cacheId, results);


                return results;
            }

            public async Task<IEnumerable<ActionPlanTrigger>> FloorAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, FloorTriggers state)
            {
                var cacheId = string.Format("LCM:::APT:::{0}:::{1}:::{2}:::{3}:::Floor:::{4}", partitionId, siteId, panelId, deviceId, state);
                var cached = floorCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenant, cacheId);

				if (cached != null) return cached;


                var results = await dataManager.FindFloorTriggers(tenant, partitionId, siteId, panelId, deviceId);
                ProcessTriggerResults(results);
                floorCacheManager.Set(tenant, cacheId, results);


                return results;
            }


			public async Task<IEnumerable<ActionPlanTrigger>> UserDbAction(ITenantConfig tenant, int partitionId, UserDbTriggers state)
			{
				// Only the partition and the state form this key, because user database triggers
				// are not tied to a site or device.
				var cacheId = string.Format("LCM:::APT:::{0}:::DBUser:::{1}", partitionId, state);
				var cached = userDbCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenant, cacheId);

				if (cached != null) return cached;


				var results = await dataManager.FindUserDbTriggers(tenant, partitionId);
				ProcessTriggerResults(results);
				userDbCacheManager.Set(tenant, cacheId, results);


				return results;
			}

            public async Task<IEnumerable<ActionPlanTrigger>> InputAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, InputTriggers state)
            {
                var cacheId = string.Format("LCM:::APT:::{0}:::{1}:::{2}:::{3}:::Input:::{4}", partitionId, siteId, panelId, deviceId, state);
                var cached = inputCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenant, cacheId);

                if (cached != null) return cached;

                var results = await dataManager.FindInputTriggers(tenant, partitionId, siteId, panelId, deviceId);
                ProcessTriggerResults(results);
                inputCacheManager.Set(tenant, cacheId, results);


                return results;
            }

            public async Task<IEnumerable<ActionPlanTrigger>> OutputAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, OutputTriggers state)
            {
                var cacheId = string.Format("LCM:::APT:::{0}:::{1}:::{2}:::{3}:::Output:::{4}", partitionId, siteId, panelId, deviceId, state);
                var cached = outputCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenant, cacheId);

                if (cached != null) return cached;

                var results = await dataManager.FindOutputTriggers(tenant, partitionId, siteId, panelId, deviceId);
                ProcessTriggerResults(results);
                outputCacheManager.Set(tenant, cacheId, results);


                return results;
            }

            public async Task<IEnumerable<ActionPlanTrigger>> LoginAction(ITenantConfig tenant, Administrator administrator, LoginTriggers state)
            {
                // The key holds only the administrator id and the state, so changes to that
                // administrator's privileges are not seen until ClearAllLogin flushes the entry.
                var cacheId = string.Format("LCM:::APT:::{0}::{1}", administrator.Id, state);
                var cached = loginCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenant, cacheId);

                if (cached != null) return cached;

                // This reduces the privileges to distinct partition ids; privileges in partitions
                // 1, 1 and 3 give [1, 3].
                var authorisedParitions = administrator.PartitionPrivileges.GroupBy(e => e.PartitionId).Select(f => f.First().PartitionId).ToList();
                var results = await dataManager.FindLoginTriggers(tenant, administrator.SystemAdmin, authorisedParitions);
                ProcessTriggerResults(results);
                loginCacheManager.Set(tenant, cacheId, results);

                return results;
            }

            /// <summary>
            /// Triggers are changed in place, so the objects the caller passed are the ones that
            /// get cached; a null collection throws in the foreach.
            /// </summary>
            private void ProcessTriggerResults(IEnumerable<ActionPlanTrigger> triggers)
            {
                foreach(var at in triggers)
                {
                    // make sure all the times are specified as UTC if set
                    if(at.StartTime != null)
                    {
                        // Only the Kind changes and the ticks stay the same: an unspecified 08:00
                        // becomes 08:00 UTC, and Local or Utc values are left untouched.
                        if(at.StartTime.Value.Kind == DateTimeKind.Unspecified)
                        {
                            at.StartTime = DateTime.SpecifyKind(at.StartTime.Value, DateTimeKind.Utc);
                        }
                    }

                    if(at.EndTime != null)
                    {
                        if(at.EndTime.Value.Kind == DateTimeKind.Unspecified)
                        {
                            at.EndTime = DateTime.SpecifyKind(at.EndTime.Value, DateTimeKind.Utc);
                        }
                    }
                }
            }
        }
    }
}
