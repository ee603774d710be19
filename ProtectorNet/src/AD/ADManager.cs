/*
 * Keeps local group and user records in line with Active Directory by polling on a timer, and also
 * offers on-demand lookups of groups, users and user-schema attributes. A sync run reads the
 * configuration and fetches changed watched groups with a DirSync search, handing each group to
 * the data manager. It then reuses the same searcher for users who belong to those groups, passing
 * along the user ids that the group pass returned. Changes are committed once, and only then are
 * the DirSync checkpoints recorded by the two passes written through the persistence manager,
 * followed by conflict marking, the last-sync timestamp and cleanup. The isSynchronizing flag and
 * the single polling timer are shared by the timer callback, Start, Stop and the sync run, and the
 * timer is paused for the whole run.
 */
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using ProtectorNet.Resources;
using System.Threading.Tasks;
using System.Threading;
using System.Data.SqlClient;
using System.Data.Entity;
using ProtectorNet.Licensing;
using ProtectorNet.Helpers;

namespace ProtectorNet.AD
{
    public class ADManager : IADManager, IAppComponent, IDisposable
    {
        private const string FIELD_DELETED = "isdeleted";
        private const string FIELD_GUID = "objectguid";
        private const string FIELD_OBJECTCLASS = "objectclass";
        private const string FIELD_GROUP_MEMBER = "member";
        private const string FIELD_EXPIRES = "accountexpires";

        /// <summary>
        /// Delay in milliseconds before the first timer tick after the timer is created, so 60
        /// seconds. Later restarts through StartTimer use the polling interval instead.
        /// </summary>
        private const int START_UP_DELAY = 60000;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ADManager));

        private IADPersistenceManager persistenceManager = IOC.R<IADPersistenceManager>(true);
        private IADDataManager dataManager = IOC.R<IADDataManager>(true);
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);

        /// <summary>
        /// Set inside the background sync task and cleared when it ends. Both DoSync and
        /// TimerElapsed read it to drop a request while a run is in progress.
        /// </summary>
        private bool isSynchronizing = false;
        // Checkpoints recorded by the passes, saved once the sync changes are committed.
        private ADPersistenceToken pendingGroupToken;
        private ADPersistenceToken pendingUserToken;
        public bool IsRunning { get; private set; }

        private Timer pollingTimer;

        public string Description { get { return WardenResource.ComponentADManager; } }

        public ADManager()
        {}

        /// <summary>
        /// Stop has to run before Start because Start returns early while IsRunning is true. The
        /// pair re-reads the configuration and rebuilds the timer schedule. A forced refresh then
        /// runs a full sync, which ignores any saved DirSync checkpoints.
        /// </summary>
        public async Task UpdateConfiguration(bool forceRefresh)
        {
            log.DebugFormat("Update Configuration Called with force refresh {0}", forceRefresh);
            await Stop();
            await Start();
            if(forceRefresh)
                await Synchronize(ADSyncMode.FullSync);
        }

        /// <summary>
        /// This only disables the timer without disposing it, so a later Start can reuse the same
        /// timer. The returned task is already complete.
        /// </summary>
        public Task Stop()
        {
            StopTimer();
            IsRunning = false;
            return Task.FromResult(false);
        }

        public async Task ClearCache(int customerId)
        {
            log.WarnFormat("Clearing AD Manager Cache");

            // Clear the tokens
            persistenceManager.ClearToken(PersistenceFileType.All);
            using (var db = new MainDatabaseContext())
            {
                await dataManager.ClearCache(db, customerId);
            }
        }

        public List<string> FindPossibleAttributesForUser()
        {
            var attributes = new List<string>();
            var config = GetConfiguration();

            // A missing configuration or forest name gives an empty list instead of an error.
            if (config == null || string.IsNullOrEmpty(config.LDAPFQDN))
                return attributes;

            // Check the AD schema
            using (var schema = ActiveDirectorySchema.GetSchema(new DirectoryContext(DirectoryContextType.Forest, config.LDAPFQDN)))
            {
                using (var userClass = schema.FindClass("user"))
                {
                    // GetAllProperties covers both the mandatory and the optional attributes of
                    // the schema's user class. Each one is added by its string form.
                    foreach (var p in userClass.GetAllProperties())
                        attributes.Add(p.ToString());
                }
            }

            return attributes;
        }

        public List<ADGroupInfo> FindGroups(string filter = null)
        {
            var config = GetConfiguration();
            string connectionString = config.ConnectionString;
             if (!string.IsNullOrEmpty(config.LDAPGroupRootOU))
             {
                 connectionString = connectionString.Replace("LDAP://", "LDAP://" + config.LDAPGroupRootOU + ",");
             }
             using (var searcher = new DirectorySearcher(new DirectoryEntry(connectionString)))
             {
                 searcher.Asynchronous = true;
                 if(string.IsNullOrEmpty(filter))
                     searcher.Filter = "(&(objectClass=group))";
                 else
                     searcher.Filter = "(&(objectClass=group)(cn=" + EscapeFilterValue(filter) + "*))";

                 var groups = new List<ADGroupInfo>();
                 try
                 {
                     foreach (SearchResult result in searcher.FindAll())
                     {
                         var entry = result.GetDirectoryEntry();
                         groups.Add(new ADGroupInfo() { FullName = entry.Name, Name = entry.Name.Replace("CN=", ""), Path = entry.Path.Replace("LDAP://", ""), Id = entry.Guid });
                     }

                 }
                 catch (Exception ex)
                 {
                     // A failure part way through the enumeration is logged, and the groups
                     // collected up to that point are still returned.
                     log.Error("Failed to get AD groups", ex);
                 }
                 return groups;
             }
        }

        /// <summary>
        /// Escapes the RFC 4515 special characters as backslash plus two hex digits, leaving all
        /// other characters unchanged. For example, "a*(b" becomes "a\2a\28b".
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            var sb = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\':
                        sb.Append("\\5c");
                        break;
                    case '*':
                        sb.Append("\\2a");
                        break;
                    case '(':
                        sb.Append("\\28");
                        break;
                    case ')':
                        sb.Append("\\29");
                        break;
                    case '\0':
                        sb.Append("\\00");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        public async Task Synchronize(ADSyncMode syncMode = ADSyncMode.Differential)
        {
            await DoSync(syncMode);
        }

        private async Task DoSync(ADSyncMode syncMode)
        {
            log.Debug("Synchronize Called");

            // The timer is paused before any guard runs. The early returns for a busy manager or a
            // missing initial sync do not restart it, while the disabled-sync branch does.
            StopTimer();

            if (isSynchronizing)
            {
                log.Warn("AD Manager already synchronizing. Request ignored");
                return;
            }
                

            var config = await GetConfigurationAsync();
           

            // Make sure the configuration is valid
            if (config != null)
            {
                // Until a first sync has stored LastLDAPSync, only a full or initial sync request
                // may proceed. A differential request is dropped.
                if (!config.LastLDAPSync.HasValue && !syncMode.HasFlag(ADSyncMode.FullSync) && !syncMode.HasFlag(ADSyncMode.InitialSync))
                {
                    log.WarnFormat("Initial sync has not been completed. Skipping sync and stopping timer");
                    return;
                }
                if (!config.AllowLDAPGroupSync)
                {
                    log.DebugFormat("LDAP group synchronization is disabled, skipping sync.");
                    StartTimer(config);
                    return;
                }
                // The sync runs on a thread-pool task, and the await keeps the caller waiting
                // until the run ends.
                await Task.Run(async () =>
                {
                    try
                    {
                        using (var db = new MainDatabaseContext())
                        {
                            isSynchronizing = true;
                            // Cleared at the start so that a checkpoint left over from an earlier
                            // run can never be saved after this one.
                            pendingGroupToken = null;
                            pendingUserToken = null;
                            log.DebugFormat("Starting Synchronizing Task");

                            // Get the tokens
                            var groupToken = persistenceManager.RetreiveToken(PersistenceFileType.Group);
                            var userToken = persistenceManager.RetreiveToken(PersistenceFileType.User);

                            using (var root = new DirectoryEntry(config.ConnectionString))
                            {
                                using (var src = new DirectorySearcher(root))
                                {
                                    // get the custom fields
                                    var customFields = await GetCustomFields();

                                    // Sync the Groups first
                                    var newUserIds = await DoGroupSync(db, config, syncMode, src, groupToken, customFields);

                                    // Now Sync the Users
                                    await DoUserSync(db, config, syncMode, src, userToken, customFields, newUserIds);

                                    // Save any changes from the directory sync
                                    await db.SaveChangesAsync();

                                    if (pendingGroupToken != null)
                                        persistenceManager.SaveToken(PersistenceFileType.Group, pendingGroupToken);
                                    if (pendingUserToken != null)
                                        persistenceManager.SaveToken(PersistenceFileType.User, pendingUserToken);

                                    // Mark Conflicted records
                                    await dataManager.MarkConflictedRecords(db);

                                    // Update the Timestamp
                                    await dataManager.UpdateLastSync(db, null);

                                    // Cleanup any users with no apg
                                    await dataManager.CleanupUsersWithNoApg(db);

                                    // Cleanup the custom fields
                                    customFields = null;
                                }
                            }
                            groupToken = null;
                            userToken = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions that the passes do not catch themselves end up here. That
                        // includes any exception from the save, so neither token is written in
                        // that case.
                        log.Error("Error performing LDAP sync", ex);
                    }
                    // Restart the Timer
                    StartTimer(config);

                    isSynchronizing = false;

                });
            }
            else
            {
                log.ErrorFormat("Cannot proceed with sync, Configuration not valid");
            }
        }

        private async Task<List<UserDescriptionField>> GetCustomFields()
        {
            using (var db = new MainDatabaseContext())
            {
                // Loads only fields that are not soft-deleted and are mapped to an LDAP attribute.
                // It uses its own short-lived context, separate from the sync context.
                return await db.UserDescriptionFields.Where(a => a.DeletedOn == null && a.MappedToLDAPField != null).ToListAsync();
            }
        }

        public ADConfiguration GetConfiguration()
        {
            log.InfoFormat("Reloading AD Manager Configuration");

            // Blocking wrapper around the data manager's async lookup. The context is disposed
            // once the result is available.
            using (var db = new MainDatabaseContext())
            {
                var result = dataManager.GetConfiguration(db);
                result.Wait();

                if (result.IsFaulted)
                    throw result.Exception;

                return result.Result;
            }
        }

        public async Task<ADConfiguration> GetConfigurationAsync()
        {
            log.InfoFormat("Reloading AD Manager Configuration");

            using (var db = new MainDatabaseContext())
            {
                return await dataManager.GetConfiguration(db);
            }
        }

        /// <summary>
        /// For example, with watched group paths A and B this builds
        /// "(&amp;(objectClass=user)(|(memberOf=A)(memberOf=B)(isDeleted=TRUE)))". The isDeleted
        /// term admits tombstoned users that the search returns because Tombstone is set.
        /// </summary>
        private string BuildUserFilterString(ADConfiguration config)
        {
            // Get all the user for the group ids
            var sb = new StringBuilder("(&(objectClass=user)(|");
            foreach (var group in config.GroupsToWatch)
            {
                sb.AppendFormat("(memberOf={0})", group.Path);
            }
            sb.AppendFormat("(isDeleted=TRUE)");
            sb.Append(")");
            sb.Append(")");
            return sb.ToString();
        }

        private async Task DoUserSync(MainDatabaseContext db, ADConfiguration config, ADSyncMode syncMode, DirectorySearcher src, ADPersistenceToken token, List<UserDescriptionField> customFields, List<Guid> alreadyProcessedUsers)
        {
            log.Info("Performing a user synchronization");
            
            src.Asynchronous = true;
            src.Filter = BuildUserFilterString(config);
            src.Tombstone = true;
            // Resumes from the saved cookie on a differential run. A full sync, or a run with no
            // saved token, starts a new DirSync search that returns every matching object.
            src.DirectorySynchronization = (token != null && !syncMode.HasFlag(ADSyncMode.FullSync) ? token.PersistenceCookie : new DirectorySynchronization(DirectorySynchronizationOptions.ObjectSecurity));

            try
            {
                // Get all the user objects
                var results = new List<Tuple<Guid, SearchResult, User>>();

                // All results are collected before any are processed, so the data manager receives
                // the whole batch in one call. The User item in each tuple is left null here.
                foreach (SearchResult searchResult in src.FindAll())
                {
                    var fields = ADHelpers.Parse(searchResult);

                    // Objects without an objectguid value cannot be matched to a local record, so
                    // they are logged and skipped.
                    if (!fields.Keys.Contains(FIELD_GUID))
                    {
                        log.Error("No GUID found on User Object, unable to sync this user");
                        continue;
                    }
                    // The attribute holds the raw 16 GUID bytes in the layout that the Guid
                    // byte-array constructor reads.
                    var id = new Guid((byte[])fields[FIELD_GUID]);

                    results.Add(new Tuple<Guid, SearchResult, User>(id, searchResult, null));
                }

                // An empty result still falls through to record the checkpoint below, so an empty
                // change set advances the cookie.
                if (results.Count > 0)
                {
                    log.InfoFormat("Processing {0} user records", results.Count);

                    await ProcessUserRecords(db, config, results, customFields, alreadyProcessedUsers);
                }
                else
                {
                    log.Warn("No AD Results were processed");
                }

                // The checkpoint is recorded only after every result was processed and is saved
                // once the changes are committed; if a handled exception is thrown first, the old
                // checkpoint stays and the next run fetches the same changes again.
                pendingUserToken = new ADPersistenceToken(src.DirectorySynchronization);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                log.Error(ex);
            }
            catch (InvalidOperationException ex)
            {
                log.Error(ex);
            }
            catch (NotSupportedException ex)
            {
                log.Error(ex);
            }
        }

        private string BuildGroupFilterString(ADConfiguration config)
        {
            // Get all the user for the group ids
            var sb = new StringBuilder("(&(objectClass=group)(|");
            // Each watched group is matched by objectGUID and written as escaped octets. For
            // example, two groups give
            // "(&(objectClass=group)(|(objectGUID=\..)(objectGUID=\..)))".
            foreach (var group in config.GroupsToWatch)
            {
                sb.AppendFormat("(objectGUID={0})", GetOctetString(group.Id));
            }
            sb.Append(")");
            sb.Append(")");
            return sb.ToString();
        }

        private async Task<List<Guid>> DoGroupSync(MainDatabaseContext db, ADConfiguration config, ADSyncMode syncMode, DirectorySearcher src, ADPersistenceToken token, List<UserDescriptionField> customFields)
        {
            var alreadyProcessed = new List<Guid>();
            log.Info("Performing a group synchronization");

            

            src.Tombstone = true;
            src.Asynchronous = true;

            // With no watched groups the pass ends before it sets a filter or records a
            // checkpoint. The user pass then builds a filter that holds only the isDeleted term.
            switch (config.GroupsToWatch.Count())
            {
                case 0:
                    log.ErrorFormat("No groups are being monitored. Cannot proceed");
                    return new List<Guid>();
                default:
                    src.Filter = BuildGroupFilterString(config);
                    break;
            }

            // Uses the same cookie rule as the user pass: the saved cookie on a differential run,
            // or a new DirSync search on a full sync or when no token exists.
            src.DirectorySynchronization = (token != null && !syncMode.HasFlag(ADSyncMode.FullSync) ? token.PersistenceCookie : new DirectorySynchronization(DirectorySynchronizationOptions.ObjectSecurity));

            try
            {
                foreach (SearchResult searchResult in src.FindAll())
                {
                    var fields = ADHelpers.Parse(searchResult);

                    if (!fields.Keys.Contains(FIELD_GUID))
                    {
                        log.Error("No GUID found on Group Object, unable to sync");
                        continue;
                    }
                    var id = new Guid((byte[])fields[FIELD_GUID]);

                    // Collects the ids that each group's membership update reports. Deleted groups
                    // and groups without a member value add nothing.
                    alreadyProcessed.AddRange(await ProcessGroupRecord(db, config, id, searchResult, fields, customFields));

                }
                // Recorded only when the whole result set was read and saved once the changes are
                // committed; on a handled error the previous group checkpoint is kept.
                pendingGroupToken = new ADPersistenceToken(src.DirectorySynchronization);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                log.Error(ex);
            }
            catch (InvalidOperationException ex)
            {
                log.Error(ex);
            }
            catch (NotSupportedException ex)
            {
                log.Error(ex);
            }

            // Returned even after a handled error, and then holds the ids gathered before the
            // failure.
            return alreadyProcessed;

        }

        public void Dispose()
        {
            // Stop finishes synchronously, so discarding its completed task loses nothing.
            Stop();
        }

        public async Task Start()
        {
            if (this.IsRunning)
            {
                log.ErrorFormat("AD Manager is already running");
                return;
            }

            var config = await GetConfigurationAsync();
            // IsRunning is set whenever a configuration exists. The timer is only started when at
            // least one group is watched, so with none the manager runs but never polls.
            if (config != null)
            {
                this.IsRunning = true;

                if (config.GroupsToWatch.Count() > 0)
                {
                    StartTimer(config);
                }
            }
        }

        /// <summary>
        /// Writes each of the 16 bytes from ToByteArray as a backslash and two lowercase hex
        /// digits, giving a 48-character value that an LDAP filter accepts for a binary attribute.
        /// For example, a byte of 10 becomes "\0a".
        /// </summary>
        private static string GetOctetString(Guid id)
        {
            string result;
            result = "";
            foreach (byte b in id.ToByteArray())
                result = result + "\\" + b.ToString("x2");
            return result;
        }
        

        private async Task ProcessUserRecords(MainDatabaseContext db, ADConfiguration config, List<Tuple<Guid, SearchResult, User>> toProcess, List<UserDescriptionField> customFields, List<Guid> alreadyProcessed)
        {
            log.Info("Processing User Records");
            await dataManager.AddOrUpdateUsers(db, config, toProcess, customFields, alreadyProcessed);
        }

        private async Task<List<Guid>> ProcessGroupRecord(MainDatabaseContext db, ADConfiguration config, Guid id, SearchResult searchResult, Dictionary<string, object> fields, List<UserDescriptionField> customFields)
        {
            log.InfoFormat("Processing Group Record", id);
            // Tombstoned groups carry isdeleted. Its value is compared case-insensitively as text,
            // and the local group is removed without touching memberships or the group record.
            if (fields.Keys.Contains(FIELD_DELETED) && fields[FIELD_DELETED].ToString().ToLower() == "true")
            {
                log.DebugFormat("Group {0} record has been marked as deleted, deleting local group", id);
                await dataManager.RemoveGroup(db, id, searchResult, fields);
                return new List<Guid>();
            }

            if (fields.Keys.Contains(FIELD_GROUP_MEMBER))
            {
                log.DebugFormat("Group {0} contains member field, processing user records", id);
                try
                {
                    // The member value is cast to a list of distinguished names, and the returned
                    // ids are the users this update reports. Those ids are handed on to the user
                    // pass.
                    var newUserIds = await dataManager.UpdateGroupsUsers(db, config, id, searchResult, (List<string>)fields[FIELD_GROUP_MEMBER], customFields);
                    await dataManager.UpdateGroup(db, id, searchResult, fields);

                    return newUserIds;
                }
                catch(Exception ex)
                {
                    // After a logged failure, execution continues below, so the group record is
                    // still updated and an empty id list is returned.
                    log.Error("Error Processing Group", ex);
                }
            }
            else
            {
                // The parsed result may lack member when that attribute is not part of the change,
                // so the live entry is read to tell this apart from a group that really has no
                // members. Only an empty group has its memberships removed.
                var members = searchResult.GetDirectoryEntry().Properties[FIELD_GROUP_MEMBER];
                // No members, this me's that the group doesn't have any users
                if (members == null || members.Count == 0)
                {
                    await dataManager.RemoveAllGroupsUsers(db, new[] { id });
                }
            }

            await dataManager.UpdateGroup(db, id, searchResult, fields);

            return new List<Guid>();
        }

        /// <summary>
        /// Timer callback, which runs on a thread-pool thread. It requests a differential sync
        /// unless one is already running, and DoSync checks the flag again.
        /// </summary>
        private async void TimerElapsed(object state)
        {
            log.InfoFormat("AD Manager Timer Elapsed");

            if (!isSynchronizing)
            {
                await Synchronize(ADSyncMode.Differential);
            }
        }

        private void StartTimer(ADConfiguration config)
        {
            log.Info("Starting AD Manager Polling Timer");
            if (pollingTimer == null)
            {
                // The first tick comes after the start-up delay and then repeats every polling
                // interval. On later calls Change uses the interval as the due time too, so after
                // a sync the next tick is one full interval away.
                pollingTimer = new Timer(TimerElapsed, this, START_UP_DELAY, config.PollingInterval);
            }
            else
                pollingTimer.Change(config.PollingInterval, config.PollingInterval);
        }

        private void StopTimer()
        {
            log.Info("Stopping AD Manager Polling Timer");
            if (pollingTimer != null)
            {
                // A due time and period of -1 disable the timer without disposing it, so
                // StartTimer can re-arm it.
                pollingTimer.Change(-1, -1);
            }
        }

        public Task<SearchResult> FindUser(ADConfiguration config, string userPath)
        {
            using (var root = new DirectoryEntry(config.ConnectionString))
            {
                using (var ds = new DirectorySearcher(root))
                {
                    // Matches on the exact distinguished name. FindOne returns the first match, or
                    // null when nothing matches.
                    ds.Filter = string.Format("(&(objectClass=user)(distinguishedname={0}))", userPath);
                    return Task.FromResult(ds.FindOne());
                }
            }
        }

        public Task<SearchResult> FindUser(ADConfiguration config, Guid userId)
        {
            using (var root = new DirectoryEntry(config.ConnectionString))
            {
                using (var ds = new DirectorySearcher(root))
                {
                    ds.Asynchronous = false;
                    // The GUID is written as escaped octets so it can match the binary objectGUID
                    // attribute. The search runs synchronously, and the result is wrapped in a
                    // completed task.
                    ds.Filter = string.Format("(&(objectClass=user)(objectGUID={0}))", GetOctetString(userId));
                    return Task.FromResult(ds.FindOne());
                }
            }
        }
    }
}
