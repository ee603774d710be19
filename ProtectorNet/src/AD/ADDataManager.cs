/*
 * Synchronizes Active Directory users and groups into the access-control database through Entity
 * Framework, turning directory attributes into users, access privilege group memberships, cards
 * and pins. AddOrUpdateUsers drives the per-user import: it resolves each directory entry, creates
 * or updates the local user through CreateUser and UpdateUser, which call HandlePin and
 * HandleCardImport for each credential mapping, and then links the user to the groups named in
 * memberOf. UpdateGroupsUsers reconciles one group's membership against a list of directory paths
 * and passes users missing from the group back into AddOrUpdateUsers. Other methods soft-delete
 * users and groups, flag conflicts and email system administrators, several of them through raw
 * SQL on the same context.
 */
using DataAnnotationsExtensions;
using log4net;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.DirectoryServices;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ProtectorNet.AD
{
    /// <summary>
    /// Holds no per-instance state apart from the UserDisabled subscribers. Every method works on
    /// the MainDatabaseContext it is given, so tracked changes stay pending until that context is
    /// saved, either here or by the caller.
    /// </summary>
    public class ADDataManager : IADDataManager
    {
        /// <summary>
        /// Directory attribute names used as keys into the dictionary returned by ADHelpers.Parse
        /// and into DirectoryEntry.Properties. The comparisons against these keys are exact, so
        /// each constant must match the key spelling that Parse produces.
        /// </summary>
        private const string FIELD_DELETED = "isdeleted";
        private static readonly ILog log = LogManager.GetLogger(typeof(ADDataManager));
        private const string USER_FIRST_NAME_FIELD = "givenname";
        private const string USER_LAST_NAME_FIELD = "sn";
        private const string USER_PATH_FIELD = "distinguishedname";
        private const string USER_MEMBER_OF_FIELD = "memberOf";
        private const string USER_PATH_FOR_GROUP_FIELD = "member";
        private const string USER_UAC_FIELD = "useraccountcontrol";
        private const string GROUP_PATH_FIELD = "distinguishedname";
        private const string GROUP_DESCRIPTION_FIELD = "description";
        private const string FIELD_GUID = "objectguid";
        private const string FIELD_EXPIRES = "accountexpires";

        /// <summary>
        /// Batch size for AddOrUpdateUsers. After this many users have been fully processed,
        /// pending changes are flushed so that a large sync does not hold every change until the
        /// end.
        /// </summary>
        private const int MaxRecordsBeforeSaving = 500;

        /// <summary>
        /// Raised when a user is soft-deleted, disabled by its account-control flag, or removed for
        /// having no live group. Subscribers receive the user's cards that are not deleted.
        /// </summary>
        public event EventHandler<UserDisabledEventArgs> UserDisabled;
        /// <summary>
        /// Queries the cards only when there are subscribers, so a sync with no listeners makes no
        /// extra database round trip. The cards are read from the database, so card changes still
        /// pending on the context are not reflected.
        /// </summary>
        private async Task RaiseUserDisabled(MainDatabaseContext db, int userId)
        {
            if (this.UserDisabled != null)
            {
                var customers = await db.Cards.Where(a => a.DeletedOn == null && a.UserId == userId).ToListAsync();
                this.UserDisabled.Invoke(this, new UserDisabledEventArgs(customers));
            }
        }


        /// <summary>
        /// Each tuple holds the directory GUID, the search result and an optional already-loaded
        /// local user. GUIDs in alreadyProcessed are skipped. If an exception is thrown, it is
        /// logged and rethrown, and batches already flushed at the 500-user mark stay saved.
        /// </summary>
        public async Task AddOrUpdateUsers(MainDatabaseContext db, ADConfiguration configuration, List<Tuple<Guid, SearchResult, User>> users, List<UserDescriptionField> customFields, List<Guid> alreadyProcessed)
        {
            int counter = 0;
            try
            {
                foreach (var userInfo in users)
                {
                    // A skipped user does not add to the batch counter.
                    if (alreadyProcessed.Contains(userInfo.Item1))
                        continue;
                    log.DebugFormat("Adding/Updating User {0}", userInfo.Item1);

                    //See if existing user was sent, if not try to find user in db
                    User user = userInfo.Item3 ?? await this.FindDBUserById(db, userInfo.Item1);

                    DirectoryEntry de;
                    try
                    {
                        // If the directory entry cannot be bound, the user is treated as gone. An
                        // existing local user is soft-deleted, but without a UserDisabled event,
                        // and a user who is unknown locally is not imported at all.
                        de = userInfo.Item2.GetDirectoryEntry();

                    }
                    catch (Exception e)
                    {
                        if (user != null)
                        {
                            user.DeletedOn = DateTime.UtcNow;
                            log.Error(string.Format("Error retreiving AD Entry for {0}. This may be caused by user being deleted. Marking user as deleted", userInfo.Item1), e);
                            continue;
                        }
                        else
                        {
                            log.Error(string.Format("Error retreiving AD Entry for {0}. This may be caused by user being deleted. User does not existing locally and will be ignored", userInfo.Item1), e);

                            continue;
                        }
                    }

                    var inGroups = new List<int>();

                    var userFields = ADHelpers.Parse(de, userInfo.Item2);
                    // A user flagged isdeleted in the directory is soft-deleted locally and
                    // reported to subscribers before any creation step. As a result, a deleted
                    // directory user is never created locally.
                    if (userFields.Keys.Contains(FIELD_DELETED) && string.Equals(userFields[FIELD_DELETED].ToString(), "true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        log.WarnFormat("User {0} will not be processed as user has been deleted", userInfo.Item1);
                        if (user != null)
                        {
                            user.DeletedOn = DateTime.UtcNow;

                            await RaiseUserDisabled(db, user.Id);
                        }
                        continue;
                    }

                    if (user == null)
                    {
                        log.DebugFormat("User not found in DB. Creating User");
                        // New users are assigned to the first customer and to that customer's
                        // lowest-ordered security level. FirstAsync throws when there is no
                        // customer, which aborts the whole batch through the outer catch.
                        var customer = await db.Customers.Include("SecurityLevels").FirstAsync();
                        var sl = customer.SecurityLevels.OrderBy(a => a.Level).FirstOrDefault();

                        user = CreateUser(db, configuration, de, userInfo.Item1, userFields, user, customer, sl, customFields);
                    }
                    else
                    {
                        log.DebugFormat("User found in DB. Updating User");
                    }

                    // UpdateUser runs for new users as well, so cards, pins, custom fields and
                    // expiry are applied on creation. The group ids are captured afterwards so
                    // that the memberOf step below skips groups the user already belongs to.
                    var continueProcessing = UpdateUser(db, configuration, de, userFields, user, customFields);
                    inGroups = user.AccessPrivillegeGroups.Where(a => a.GroupSource == ObjectSource.LDAP).Select(a => a.Id).ToList();
                    user.LastSync = DateTime.UtcNow;
                    // A false result from UpdateUser means the user has just been soft-deleted.
                    // Subscribers are told, and the account-control and group steps are skipped
                    // for this user.
                    if (continueProcessing == false)
                    {
                        await RaiseUserDisabled(db, user.Id);
                        continue;
                    }
                    if (userFields.Keys.Contains(USER_UAC_FIELD))
                    {
                        // Bit 0x2 of useraccountcontrol is the directory's account-disabled flag.
                        // For example, a value of 514 (512 | 2) disables the user and notifies
                        // subscribers, while 512 re-enables it. If the attribute is absent,
                        // Disabled keeps its previous value.
                        if (((int)userFields[USER_UAC_FIELD] & 0x000002) == 0x000002)
                        {
                            user.Disabled = true;
                            await RaiseUserDisabled(db, user.Id);
                        }
                        else
                        {
                            user.Disabled = false;
                        }
                    }

                    // Each memberOf value is a group distinguished name. It is matched against the
                    // LDAPPath of live LDAP-sourced groups, and the user is added both to the
                    // group and to that group's partition. Membership is only added here, never
                    // removed; UpdateGroupsUsers handles removal.
                    foreach (string oMember in de.Properties[USER_MEMBER_OF_FIELD])
                    {
                        var groups = await db.AccessPrivilegeGroups.Include("Partition").Where(a => a.DeletedOn == null && a.LDAPPath == oMember && a.GroupSource == ObjectSource.LDAP && !inGroups.Contains(a.Id)).ToListAsync();
                        foreach (var group in groups)
                        {
                            group.Partition.Users.Add(user);
                            group.Users.Add(user);
                        }
                    }
                    counter++;

                    // The counter resets after each flush. For example, 1200 processed users cause
                    // flushes at 500 and 1000, and the remaining 200 are saved by the final
                    // SaveChangesAsync.
                    if (counter >= MaxRecordsBeforeSaving)
                    {
                        await db.SaveChangesAsync();
                        counter = 0;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Error Updating user", e);
                throw;
            }

            await db.SaveChangesAsync();
        }


        /// <summary>
        /// All three lookups eagerly load the same navigation properties. UpdateUser and the
        /// membership logic read Cards, CustomFieldValues, Partitions and AccessPrivillegeGroups
        /// without any further loading.
        /// </summary>
        private async Task<User> FindDBUserById(MainDatabaseContext db, Guid id)
        {
            return await db.Users.Include("AccessPrivillegeGroups").Include("Cards").Include("Partitions").Include("CustomFieldValues").Where(a => a.LDAPId == id).FirstOrDefaultAsync();
        }

        private async Task<User> FindDBUserByPath(MainDatabaseContext db, string path)
        {
            return await db.Users.Include("AccessPrivillegeGroups").Include("Cards").Include("Partitions").Include("CustomFieldValues").Where(a => a.LDAPPath == path).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Translates into a single query with an IN list over the given paths, so a batch of paths
        /// needs one round trip instead of one query per path.
        /// </summary>
        private async Task<List<User>> FindDBUsersByPath(MainDatabaseContext db, List<string> paths)
        {
            return await db.Users.Include("AccessPrivillegeGroups").Include("Cards").Include("Partitions").Include("CustomFieldValues").Where(a => paths.Contains(a.LDAPPath)).ToListAsync();
        }

        /// <summary>
        /// Copies directory attributes onto an existing tracked user without saving. It returns
        /// false only when the isdeleted attribute reads "true", after soft-deleting the user. In
        /// every other case it revives a soft-deleted user and returns true.
        /// </summary>
        private static bool UpdateUser(MainDatabaseContext db, ADConfiguration configuration, DirectoryEntry de, Dictionary<string, object> fields, User user, List<UserDescriptionField> customFields)
        {
            log.DebugFormat("Updating LDAP User {0} to DB User {1}", user.LDAPId, user.Id);

            // An isdeleted value other than "true", or no isdeleted key at all, clears DeletedOn.
            // A user who reappears in the directory is therefore restored by the next sync.
            if (fields.Keys.Contains(FIELD_DELETED))
            {
                if (string.Equals(fields[FIELD_DELETED].ToString(), "true", StringComparison.CurrentCultureIgnoreCase))
                {
                    log.WarnFormat("User {0} has been deleted from LDAP Server, Removing from DB", user.LDAPId);
                    user.DeletedOn = DateTime.UtcNow;
                    return false;
                }
                else
                {
                    user.DeletedOn = null;
                }
            }
            else if (user.DeletedOn != null)
            {
                user.DeletedOn = null;
            }


            // Names and path are overwritten only when their keys are present. A missing attribute
            // leaves the stored value unchanged rather than blanking it.
            if (fields.Keys.Contains(USER_FIRST_NAME_FIELD))
            {
                log.DebugFormat("{0} Field Found for user {1}. Updating Field", USER_FIRST_NAME_FIELD, user.LDAPId);
                user.FirstName = fields[USER_FIRST_NAME_FIELD].ToString().Sanitize();
            }

            if (fields.Keys.Contains(USER_LAST_NAME_FIELD))
            {
                log.DebugFormat("{0} Field Found for user {1}. Updating Field", USER_LAST_NAME_FIELD, user.LDAPId);
                user.LastName = fields[USER_LAST_NAME_FIELD].ToString().Sanitize();
            }

            if (fields.Keys.Contains(USER_PATH_FIELD))
            {
                log.DebugFormat("{0} Field Found for user {1}. Updating Field", USER_PATH_FIELD, user.LDAPId);
                user.LDAPPath = fields[USER_PATH_FIELD].ToString();
            }



            // LDAP-sourced live cards whose LDAPFieldId no longer matches any configured
            // credential item are soft-deleted. This runs before the per-item loop, so a mapping
            // removed from the configuration takes its cards with it.
            var cardToRemove = user.Cards.Where(a => a.DeletedOn == null && a.LDAPFieldId != null && a.CardSource == ObjectSource.LDAP && !configuration.LDAPCredentialConfigurationItems.Select(b => b.Id).Contains(a.LDAPFieldId.Value)).ToList();
            log.InfoFormat("Found {0} cards/pins that are mapped to a deleted LDAP Credential Configuration Field. These will be deleted", cardToRemove.Count);
            foreach (var c in cardToRemove)
            {
                c.DeletedOn = DateTime.UtcNow;
            }

            if (configuration.LDAPCredentialConfigurationItems.Count > 0)
            {
                log.InfoFormat("Found {0} LDAP Credential Fields to process for user {1}", configuration.LDAPCredentialConfigurationItems.Count, user.LDAPId);
                foreach (LDAPCredentialConfigurationItem credentialConfig in configuration.LDAPCredentialConfigurationItems)
                {
                    // Each configuration item maps to at most one card per user, matched by
                    // LDAPFieldId. Live cards are preferred; deleted cards match only when no live
                    // card exists, so a later update can revive them.
                    Card existing = user.Cards.Where(a => a.LDAPFieldId == credentialConfig.Id).OrderBy(a => a.DeletedOn != null).FirstOrDefault();

                    // Items whose CredentialType is neither Pin nor Card are ignored.
                    if (credentialConfig.CredentialType == LDAPCredentialType.Pin)
                    {
                        HandlePin(credentialConfig, user, de, existing);
                    }
                    else if (credentialConfig.CredentialType == LDAPCredentialType.Card)
                    {
                        HandleCardImport(configuration, credentialConfig, user, de, existing);
                    }
                }
            }
            else
            {
                log.InfoFormat("No LDAP Credential fields were found for user {0}. Skipping", user.LDAPId);
            }


            // Each configured custom field is read from the key made by lowercasing
            // MappedToLDAPField. An existing value is updated when the key is present and removed
            // when it is absent. A value that does not exist yet is only added when the key is
            // present, and a null attribute is stored as a null value.
            if (customFields != null && customFields.Count > 0)
            {
                foreach (var customField in customFields)
                {
                    log.InfoFormat("Custom Field {0} has changed on user {1}", customField.Name, user.LDAPId);


                    var existCustom = user.CustomFieldValues.Where(a => a.DescriptionFieldId == customField.Id).FirstOrDefault();

                    if (existCustom != null)
                    {
                        if (fields.Keys.Contains(customField.MappedToLDAPField.ToLower()))
                        {
                            existCustom.Value = fields[customField.MappedToLDAPField.ToLower()] == null ? null : fields[customField.MappedToLDAPField.ToLower()].ToString();
                        }
                        else
                        {
                            user.CustomFieldValues.Remove(existCustom);
                        }
                    }
                    if (existCustom == null)
                    {
                        if (fields.Keys.Contains(customField.MappedToLDAPField.ToLower()))
                        {
                            user.CustomFieldValues.Add(new UserDescriptionFieldValue { UserId = user.Id, DescriptionFieldId = customField.Id, Value = fields[customField.MappedToLDAPField.ToLower()] == null ? null : fields[customField.MappedToLDAPField.ToLower()].ToString() });
                        }
                    }
                }
            }
            else
            {
                log.InfoFormat("No Custom Fields fields were found for user {0}. Skipping", user.LDAPId);
            }


            // accountexpires is a Windows file time. A value of 0 or long.MaxValue is treated as
            // no expiry. Any other value is converted to local time and moved back one day, with a
            // floor of 2000-01-01, so an expiry far in the past becomes 2000-01-01.
            if (fields.Keys.Contains(FIELD_EXPIRES))
            {
                log.DebugFormat("{0} Field Found for user {1}. Updating Field", FIELD_EXPIRES, user.LDAPId);
                if (fields[FIELD_EXPIRES] == null)
                {
                    user.ExpiresOn = null;
                }
                else
                {
                    var fileTimeExpires = Convert.ToInt64(fields[FIELD_EXPIRES]);
                    if (fileTimeExpires == 0 || fileTimeExpires == 0x7FFFFFFFFFFFFFFF)
                    {
                        user.ExpiresOn = null;
                    }
                    else
                    {

                        var expires = DateTime.FromFileTime(fileTimeExpires).AddDays(-1);

                        if (expires < new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                        {
                            expires = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        }

                        user.ExpiresOn = expires;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maintains the single pin-type card for one credential mapping. The pin is read from the
        /// first value of the lowercased PinField attribute and must parse as an int. When parsing
        /// fails, a warning is logged and nothing changes, so an existing pin is kept.
        /// </summary>
        private static void HandlePin(LDAPCredentialConfigurationItem credentialConfig, User user, DirectoryEntry de, Card existing)
        {
            log.InfoFormat("Attempting to import pin for user {0}", user.LDAPId);
            if (existing == null)
            {
                int pin;
                if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pin))
                {
                    log.DebugFormat("No existing entry exists for pin for user {0}. Creating new pin for config entry {1}", user.LDAPId, credentialConfig.Id);
                    Card newCard = new Card(user.CustomerId, pin);
                    newCard.CardSource = ObjectSource.LDAP;
                    newCard.LDAPFieldId = credentialConfig.Id;
                    user.Cards.Add(newCard);
                }
                else
                {
                    log.WarnFormat("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                    return;
                }
            }
            else
            {
                // A matching record with a positive SiteCode is a card, not a pin. It is
                // soft-deleted before the pin is parsed, so a failed parse leaves this mapping
                // with no live credential.
                if (existing.SiteCode > 0)
                {
                    log.DebugFormat("Entry exists for user {0} and config entry {1} but is a non-pin entry. Attempting to delete and recreate", user.LDAPId, credentialConfig.Id);
                    existing.DeletedOn = DateTime.UtcNow;
                    int pin;
                    if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pin))
                    {
                        Card newCard = new Card(user.CustomerId, pin);
                        newCard.CardSource = ObjectSource.LDAP;
                        newCard.LDAPFieldId = credentialConfig.Id;
                        user.Cards.Add(newCard);
                    }
                    else
                    {
                        log.WarnFormat("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                        return;
                    }
                }
                else
                {
                    log.DebugFormat("Pin entry exists for user {0} and config entry {1} attempting to update", user.LDAPId, credentialConfig.Id);
                    int pin;

                    if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pin))
                    {
                        // For pin records, the pin is stored in both PinNumber and CardNumber.
                        existing.PinNumber = pin;
                        existing.CardNumber = pin;
                    }
                    else
                    {
                        log.WarnFormat("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a site code, card number and pin according to the mapping's CredentialMethod,
        /// validates them, then creates, replaces or updates the single card for this mapping. An
        /// unknown method returns without touching the existing card.
        /// </summary>
        private static void HandleCardImport(ADConfiguration configuration, LDAPCredentialConfigurationItem credentialConfig, User user, DirectoryEntry de, Card existing)
        {

            int siteCode = 0;
            int card = 0;
            int pin = 0;
            log.InfoFormat("Processing card number import for user {0} using field configuration {1} and method {2}", user.LDAPId, credentialConfig.Id, credentialConfig.CredentialMethod);
            // FixedSiteCode takes the site code from the configuration and the card number from
            // CardField. The pin comes from PinField when it parses and is 0 otherwise. Value
            // throws if FixedSiteCode is null.
            if (credentialConfig.CredentialMethod == LDAPCredentialMethod.FixedSiteCode)
            {
                siteCode = credentialConfig.FixedSiteCode.Value;
                log.DebugFormat("Used Fixed Site Code Mode with value {0}", siteCode);
                if (de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.CardField.ToLower()][0].ToString(), out card))
                {
                    if (!string.IsNullOrEmpty(credentialConfig.PinField) && de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pin))
                    {
                        log.DebugFormat("Successfully processed card entry of {0}-{1} for user {2} with pin {3}", siteCode, card, user.LDAPId, pin);
                    }
                    else
                    {
                        pin = 0;
                        log.DebugFormat("Successfully processed card entry of {0}-{1} for user {2} with automatic pin {3}", siteCode, card, user.LDAPId, pin);
                    }
                }
                else
                {
                    card = 0;
                    pin = 0;
                }
            }
            else if (credentialConfig.CredentialMethod == LDAPCredentialMethod.ImportMultipleField)
            {
                var siteCodeString = de.Properties[credentialConfig.SiteCodeField.ToLower()] != null && de.Properties[credentialConfig.SiteCodeField.ToLower()].Count > 0 ? de.Properties[credentialConfig.SiteCodeField.ToLower()][0].ToString() : null;
                var cardString = de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 ? de.Properties[credentialConfig.CardField.ToLower()][0].ToString() : null;
                var pinString = credentialConfig.PinField != null && de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 ? de.Properties[credentialConfig.PinField.ToLower()][0].ToString() : null;

                if (int.TryParse(siteCodeString, out siteCode) && int.TryParse(cardString, out card))
                {
                    if (!string.IsNullOrEmpty(credentialConfig.PinField))
                    {
                        if (!int.TryParse(pinString, out pin))
                        {
                            pin = 0;
                        }
                    }
                    else
                    {
                        pin = 0;
                    }
                }
                else
                {
                    siteCode = 0;
                    pin = 0;
                    card = 0;
                    if (existing != null)
                    {
                        existing.DeletedOn = DateTime.UtcNow;
                    }
                }
            }
            else if (credentialConfig.CredentialMethod == LDAPCredentialMethod.ImportSingleField)
            {
                // ImportSingleField splits one attribute on commas: "12,3456" gives site code 12
                // and card 3456 with no pin, and "12,3456,7890" adds pin 7890. Items after the
                // third are ignored, and a single item or any parse failure yields zeros.
                var str = de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 ? de.Properties[credentialConfig.CardField.ToLower()][0].ToString() : null;
                log.DebugFormat("Using Single Field {0} with value {1} for user {2}", credentialConfig.CardField, str, user.LDAPId);
                if (str != null)
                {
                    var items = str.Split(',');
                    if (items.Count() == 1)
                    {
                        log.WarnFormat("Only a single entry found in field {0} unable to proceed", credentialConfig.CardField);
                        siteCode = 0; pin = 0; card = 0;
                    }
                    else if (items.Count() == 2)
                    {
                        log.WarnFormat("Two entries found in field {0} attempting to import sitecode and card number", credentialConfig.CardField);
                        pin = 0;
                        if (!int.TryParse(items[0], out siteCode) || !int.TryParse(items[1], out card))
                        {
                            card = 0; siteCode = 0;
                        }
                    }
                    else if (items.Count() >= 3)
                    {
                        log.WarnFormat("Three entries found in field {0} attempting to import sitecode, card number and pin", credentialConfig.CardField);
                        if (!int.TryParse(items[0], out siteCode) || !int.TryParse(items[1], out card) || !int.TryParse(items[2], out pin))
                        {
                            pin = 0; card = 0; siteCode = 0;
                        }
                    }
                }
                else { siteCode = 0; card = 0; pin = 0; }
            }
            else
            {
                return;
            }

            // Valid credentials need a site code from 1 to 65535 and a card number from 1 to
            // 999999999. Anything else soft-deletes the existing card and stops, so a bad
            // directory value removes the credential rather than keeping stale data.
            if (siteCode == 0 || card == 0 || siteCode > 65535 || card > 999999999)
            {
                log.WarnFormat("Failed to build credential for user {0}, Calculated values of {1}-{2} are not valid", user.LDAPId, siteCode, card);
                if (existing != null)
                {
                    existing.DeletedOn = DateTime.UtcNow;
                }
                return;
            }

            // A missing or out-of-range pin reuses the existing card's pin when that card belongs
            // to the same directory user, which keeps pins stable across syncs. Otherwise a random
            // pin is generated. This reads existing.User, so that navigation property must be
            // available.
            if (pin == 0 || pin > 999999999)
            {
                if (existing != null && existing.User.LDAPId == user.LDAPId)
                {
                    log.WarnFormat("Pin Number not found or invalid for card {0}-{1} on user {2} but previous pin exists, using previous entry. (Existing value {3})", siteCode, card, user.LDAPId, existing.PinNumber);
                    pin = existing.PinNumber;
                }
                else
                {
                    log.WarnFormat("Pin Number not found or invalid for card {0}-{1} on user {2} generating random pin.", siteCode, card, user.LDAPId, pin);
                    int max = 9999;
                    // LDAPAutoGeneratedPinSize picks the upper bound. Sizes outside 4 to 9 fall
                    // back to 9999. Because the upper bound is exclusive, size 4 yields pins from
                    // 1000 to 9998 and size 6 yields pins from 1000 to 999998.
                    switch (configuration.LDAPAutoGeneratedPinSize)
                    {
                        case 4: max = 9999; break;
                        case 5: max = 99999; break;
                        case 6: max = 999999; break;
                        case 7: max = 9999999; break;
                        case 8: max = 99999999; break;
                        case 9: max = 999999999; break;
                    }
                    pin = NextSecureInt(1000, max);
                }
            }

            if (existing == null)
            {
                log.DebugFormat("No existing card record for {0}-{1} on user {2} found. Creating new record", siteCode, card, user.LDAPId);
                Card newCard = new Card(user.CustomerId, siteCode, card, pin);
                newCard.CardSource = ObjectSource.LDAP;
                newCard.LDAPFieldId = credentialConfig.Id;
                user.Cards.Add(newCard);
            }
            else
            {
                // A matching record with SiteCode 0 is a pin entry. It is soft-deleted and a new
                // card record replaces it, rather than converting the pin record in place.
                if (existing.SiteCode == 0)
                {
                    log.WarnFormat("Existing card record for {0}-{1} on user {2} found but is the wrong type of credential, deleting and recreating", siteCode, card, user.LDAPId);
                    existing.DeletedOn = DateTime.UtcNow;
                    Card newCard = new Card(user.CustomerId, siteCode, card, pin);
                    newCard.CardSource = ObjectSource.LDAP;
                    newCard.LDAPFieldId = credentialConfig.Id;
                    user.Cards.Add(newCard);
                }
                else
                {
                    log.DebugFormat("Existing card record for {0}-{1} on user {2} found. Updating record", siteCode, card, user.LDAPId);
                    existing.CardNumber = card;
                    existing.SiteCode = siteCode;
                    existing.PinNumber = pin;
                    // Updating in place also revives a card that was soft-deleted earlier for the
                    // same mapping.
                    existing.DeletedOn = null;
                }
            }
        }

        /// <summary>
        /// Returns a uniform value in [minValue, maxValue), with maxValue excluded. If maxValue is
        /// not greater than minValue, minValue is returned.
        /// </summary>
        private static int NextSecureInt(int minValue, int maxValue)
        {
            long range = (long)maxValue - minValue;
            if (range <= 0)
                return minValue;

            using (var rng = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[4];
                // Rejection sampling removes modulo bias. Accepted values run from 0 to limit, a
                // count that is an exact multiple of range. For range 8999, 2^32 % 8999 is 5567,
                // so the limit is 4294961728. A draw of 20000 then gives 1000 + 20000 % 8999 =
                // 3002.
                uint limit = uint.MaxValue - (uint)(((ulong)uint.MaxValue + 1) % (ulong)range);
                uint value;
                do
                {
                    rng.GetBytes(bytes);
                    value = BitConverter.ToUInt32(bytes, 0);
                }
                while (value > limit);
                return (int)(minValue + value % range);
            }
        }

        /// <summary>
        /// Builds a new User object with names defaulting to "Not Set", the given security level,
        /// the directory GUID and LDAP as its source. The incoming user argument is ignored and
        /// replaced. The distinguishedname key is required; without it the dictionary indexer
        /// throws.
        /// </summary>
        private static User CreateUser(MainDatabaseContext db, ADConfiguration configuration, DirectoryEntry de, Guid id, Dictionary<string, object> fields, User user, Customer customer, SecurityLevel sl, List<UserDescriptionField> customFields)
        {
            log.DebugFormat("Creating Database User for LDAP User {0}", id);
            user = new User(customer.Id,
                fields.ContainsKey(USER_FIRST_NAME_FIELD) ? fields[USER_FIRST_NAME_FIELD].ToString().Sanitize() : "Not Set",
                fields.ContainsKey(USER_LAST_NAME_FIELD) ? fields[USER_LAST_NAME_FIELD].ToString().Sanitize() : "Not Set");
            user.SecurityLevelId = sl.Id;
            user.LDAPId = id;
            user.UserSource = ObjectSource.LDAP;

            user.LDAPPath = fields[USER_PATH_FIELD].ToString();


            return user;
        }

        /// <summary>
        /// Collects the affected partitions before soft-deleting, then marks each partition as
        /// changed so the panels receive the removals. The update runs as raw SQL, so users already
        /// tracked by this context keep their old DeletedOn values in memory.
        /// </summary>
        public async Task RemoveUsers(MainDatabaseContext db, List<Guid> ids)
        {
            log.InfoFormat("Removing {0} LDAP users from DB", ids.Count);
            // The empty-list guard also keeps the SQL IN list from being empty.
            if (ids.Count > 0)
            {

                var partitions = await db.Users.Where(a => a.UserSource == ObjectSource.LDAP && ids.Contains(a.LDAPId.Value)).SelectMany(a => a.Partitions).Select(a => a.Id).Distinct().ToListAsync();
                // GUIDs are quoted and comma-joined into the statement text, for example
                // 'guid1','guid2'. Only the timestamp is passed as a parameter.
                string cmd = string.Format("Update dbo.Users set DeletedOn=@DeletedOn Where LDAPId in ({0})", string.Join(",", ids.Select(a => "'" + a.ToString() + "'")));
                await db.Database.ExecuteSqlCommandAsync(cmd, new SqlParameter("@DeletedOn", DateTime.UtcNow));
                foreach (var p in partitions)
                {
                    PanelChangeTrackerHelpers.TriggerChangeTracker(db, p);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no customer or when the first customer has an empty LDAPFQDN.
        /// Otherwise the monitored groups are every live group that has both an LDAP id and a path,
        /// each mapped with its name used as both Name and FullName.
        /// </summary>
        public async Task<ADConfiguration> GetConfiguration(MainDatabaseContext db)
        {
            var customer = await db.Customers.Include("LDAPCredentialConfigurationItems").FirstOrDefaultAsync();

            if (customer != null)
            {

                if (!string.IsNullOrEmpty(customer.LDAPFQDN))
                {

                    var groups = await db.AccessPrivilegeGroups.Where(a => a.LDAPId != null && a.LDAPPath != null && a.DeletedOn == null).ToListAsync();
                    log.InfoFormat("{0} groups found to monitor", groups.Count);
                    return new ADConfiguration(customer, groups.Select(a => new ADGroupInfo { FullName = a.Name, Name = a.Name, Id = a.LDAPId.Value, Path = a.LDAPPath }).ToList());
                }
                else
                {
                    log.WarnFormat("LDAP FQDN is null. Configuration will not be returned");
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the stored SQL command scoped to one customer id. The statement acts on the
        /// database directly, so entities already tracked by this context are not refreshed.
        /// </summary>
        public async Task ClearCache(MainDatabaseContext db, int customerId)
        {
            await db.Database.ExecuteSqlCommandAsync(SQL.sRemoveAllLDAPUsersAndAPGAssociations, new SqlParameter("@CustomerId", customerId));


        }

        /// <summary>
        /// Only a live group with this directory GUID is updated. The path is refreshed from
        /// distinguishedname and the description from description, and a null description is stored
        /// as null.
        /// </summary>
        public async Task UpdateGroup(MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields)
        {
            log.InfoFormat("Attempting to update Group {0}", id);

            var apg = await db.AccessPrivilegeGroups.FirstOrDefaultAsync(a => a.LDAPId == id && a.DeletedOn == null);


            if (apg == null)
            {
                log.WarnFormat("Group {0} could not be updated, no matching group found", id);
                return;
            }
            else if (apg.DeletedOn != null)
            {
                log.WarnFormat("Group {0} could not be updated, group was previously deleted on {1}", id, apg.DeletedOn);
                return;
            }

            apg.LastSync = DateTime.UtcNow;
            if (fields.Keys.Contains(USER_PATH_FIELD))
            {
                apg.LDAPPath = fields[USER_PATH_FIELD].ToString();
            }

            if (fields.Keys.Contains(GROUP_DESCRIPTION_FIELD))
            {
                apg.Description = fields[GROUP_DESCRIPTION_FIELD] != null ? fields[GROUP_DESCRIPTION_FIELD].ToString() : null;
            }

            // Changes are saved before the cleanup statement runs, so that the raw SQL sees the
            // updated group.
            await db.SaveChangesAsync();

            await db.Database.ExecuteSqlCommandAsync(SQL.cCleanupLDAPUsersWithNoGroups);

        }

        /// <summary>
        /// Soft-deletes the group and saves it first. Its membership rows are then removed with raw
        /// SQL, because the saved group no longer matches the DeletedOn == null filters used
        /// elsewhere.
        /// </summary>
        public async Task RemoveGroup(MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields)
        {
            log.InfoFormat("Attempting to remove Group {0}", id);

            var apg = await db.AccessPrivilegeGroups.FirstOrDefaultAsync(a => a.LDAPId == id && a.DeletedOn == null);


            if (apg == null)
            {
                log.WarnFormat("Group {0} could not be updated, no matching group found", id);
                return;
            }
            else if (apg.DeletedOn != null)
            {
                log.WarnFormat("Group {0} could not be updated, group was previously deleted on {1}", id, apg.DeletedOn);
                return;
            }

            apg.LastSync = DateTime.UtcNow;
            apg.DeletedOn = DateTime.UtcNow;

            await db.SaveChangesAsync();

            await db.Database.ExecuteSqlCommandAsync("Delete from AccessPrivilegeGroupUsers where AccessPrivilegeGroup_Id = @GroupId", new SqlParameter("@GroupId", apg.Id));
        }

        /// <summary>
        /// Runs the two flag statements, then counts all LDAPConflicts rows across the whole
        /// database. Every customer receives that same total through the notification manager, and
        /// email is sent only when the total is above zero.
        /// </summary>
        public async Task MarkConflictedRecords(MainDatabaseContext db)
        {
            await db.Database.ExecuteSqlCommandAsync(SQL.sFlagUsersWithConflicts);
            await db.Database.ExecuteSqlCommandAsync(SQL.sFlagCardsWithConflicts);

            int conflictCount = await db.LDAPConflicts.CountAsync();

            var customerIds = await db.Customers.Select(a => a.Id).ToListAsync();

            foreach (var customerId in customerIds)
            {
                await IOC.R<INotificationManager>(true).LDAPConflictMessage(customerId, conflictCount);
                if (conflictCount > 0)
                    await NotifySystemAdminsViaEmail(db, customerId, conflictCount);
            }
        }

        /// <summary>
        /// Sends one message per call, with every eligible system administrator as a recipient and
        /// each Username used as an email address. Nothing is sent when the customer has no email
        /// host configured.
        /// </summary>
        private async Task NotifySystemAdminsViaEmail(MainDatabaseContext db, int customerId, int count)
        {
            var customer = await db.Customers.Where(a => a.Id == customerId).FirstOrDefaultAsync();
            if (customer.EmailConfiguration != null && !string.IsNullOrEmpty(customer.EmailConfiguration.HostAddress))
            {
                var client = customer.EmailConfiguration.GetClient();
                var productName = this.GetProductName();


                // Administrators are throttled to one email every 4 hours. The AddHours comparison
                // runs in SQL against local DateTime.Now, the same clock used when
                // LastNotifiedAboutLDAPConflict is set below.
                var systemAdmins = await db.Administrators.Where(a => a.CustomerId == customerId && a.DeletedOn == null && a.SystemAdmin == true && (a.LastNotifiedAboutLDAPConflict == null || DbFunctions.AddHours(a.LastNotifiedAboutLDAPConflict, 4) <= DateTime.Now)).ToListAsync();
                if (systemAdmins.Count > 0)
                {
                    MailMessage mm = new MailMessage();
                    mm.From = new MailAddress(customer.EmailConfiguration.ReplyAddress);
                    mm.Subject = productName + " LDAP Conflict Warning";
                    mm.IsBodyHtml = true;
                    mm.Body = this.BuildConflictEmail(productName);

                    foreach (var systemAdmin in systemAdmins)
                    {
                        mm.To.Add(systemAdmin.Username);
                        systemAdmin.LastNotifiedAboutLDAPConflict = DateTime.Now;
                    }
                    // The timestamps are saved only after a successful send. If SendMailAsync
                    // throws, the administrators remain eligible on the next run.
                    await client.SendMailAsync(mm);
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Fills {0} with the product name and {1} with the current local time. Because the
        /// template goes through string.Format, any literal brace added to the HTML must be
        /// doubled.
        /// </summary>
        private string BuildConflictEmail(string productName)
        {
            return string.Format(@"<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
                    <title>{0} LDAP Conflict Warning</title>
                </head>

                <body>
                    <div>
                        <table cellspacing='0' cellpadding='2' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
                            <tr>
                                <td colspan='4'>

                                    <h1 style='margin: 0 0 5px 0; padding: 0; color: #B15716; font-size: 20px'>{0} LDAP Conflict Warning</h1>
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 6px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='text-align: right'>{1}
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='font-size: 16px;'>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <b style='color: #333; font-size: 16px;'>Attention System Administrator of {0}, </b>
                                    </p>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <p>
                                            This is a courtesy email to let you know that a recent LDAP synchronization has caused a conflict with one or more users.  To prevent conflicting schedules
					    for these users we have temporarily disabled all their access.  Please login to your {0} system for more information on the users affected.
                                        </p>
                                    </p>
                                    <br />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 2px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='color: #333; font-size: 12px;'>You are receiving this notification because {0} has been configured to send email notifications.  This may be configured within the {0} software</td>
                            </tr>
                        </table>
                    </div>
                </body>
                </html>", productName, DateTime.Now);
        }

        /// <summary>
        /// Reads ProductName from the version resource of the process's entry assembly, so the name
        /// depends on the executable that hosts this code.
        /// </summary>
        private string GetProductName()
        {
            var fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            return fileInfo.ProductName;
        }

        /// <summary>
        /// Sets LastLDAPSync on every customer, defaulting to local DateTime.Now when no date is
        /// given, and saves immediately.
        /// </summary>
        public async Task UpdateLastSync(MainDatabaseContext db, DateTime? date = null)
        {
            var customers = await db.Customers.ToListAsync();
            foreach (var customer in customers)
            {
                customer.LastLDAPSync = date ?? DateTime.Now;
            }

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Deletes the membership rows of every group, live or deleted, whose LDAPId is in ids. The
        /// GUIDs are quoted and comma-joined into the IN list.
        /// </summary>
        public async Task RemoveAllGroupsUsers(MainDatabaseContext db, params Guid[] ids)
        {
            await db.Database.ExecuteSqlCommandAsync(string.Format("Delete From AccessPrivilegeGroupUsers where AccessPrivilegeGroup_Id in (Select Id from AccessPrivilegeGroups where LDAPId in ({0}))", string.Join(",", ids.Select(a => "'" + a.ToString() + "'"))));
        }

        /// <summary>
        /// Makes the group identified by directory GUID id match userPaths, then saves. Returns the
        /// GUIDs of users found in the directory but not linked by path locally; those users pass
        /// through AddOrUpdateUsers and join groups through their memberOf values.
        /// </summary>
        public async Task<List<Guid>> UpdateGroupsUsers(MainDatabaseContext db, ADConfiguration configuration, Guid id, SearchResult searchResult, List<string> userPaths, List<UserDescriptionField> customFields)
        {
            var toUpdate = new List<Guid>();
            var apgs = await db.AccessPrivilegeGroups.Include("Partition").Where(a => a.LDAPId == id && a.DeletedOn == null).ToListAsync();

            //Step 1 - Remove all users that are in the group that shouldnt be there based on the query.
            var usersInGroupAndNotInUsers = await db.AccessPrivilegeGroups.Where(a => a.LDAPId == id).SelectMany(a => a.Users).Where(a => a.DeletedOn == null && a.LDAPPath != null && !userPaths.Contains(a.LDAPPath)).Select(a => a.Id).ToListAsync();
            // Removal applies only when there are stale users and at least one live group with
            // this id, so neither IN list is empty. Only rows for live groups are deleted.
            if (usersInGroupAndNotInUsers.Count() > 0 && apgs.Count() > 0)
            {
                await db.Database.ExecuteSqlCommandAsync(string.Format("DELETE FROM AccessPrivilegeGroupUsers where User_Id IN ({0}) and AccessPrivilegeGroup_Id in ({1})", string.Join(",", usersInGroupAndNotInUsers), string.Join(",", apgs.Select(a => a.Id))));
            }

            // The partitions of the removed users are marked changed so that the panels drop their
            // access.
            var usersInGroupCheck = await (from u in db.Users
                                           from partition in u.Partitions
                                           where usersInGroupAndNotInUsers.Contains(u.Id) && partition.DeletedOn == null
                                           select partition).ToListAsync();
            var panelChangeTracker = IOC.R<IPanelChangeTracker>(true);
            foreach (Partition p in usersInGroupCheck)
            {
                panelChangeTracker.MarkAsChanged(db.Tenant, p);
            }

            //Step 2 load all users that are in the query.
            var existingPaths = (await db.AccessPrivilegeGroups.Where(a => a.LDAPId == id).SelectMany(a => a.Users).Where(a => a.LDAPPath != null && a.DeletedOn == null).Select(a => a.LDAPPath).ToListAsync()).ToList();

            //Step 3 Enumerate all users in query,  load from db by path
            //if user found add to existing array otherwise add path to list of ones that need to be imported
            var usersToImport = userPaths.Where(a => !existingPaths.Contains(a)).ToList();

            var usersToUpdate = await this.FindDBUsersByPath(db, usersToImport);
            var searchResults = new List<Tuple<Guid, SearchResult, User>>();
            // Paths found locally are added to every matching group and partition, then refreshed
            // from a fresh directory lookup through UpdateUser. Paths not found locally are
            // fetched by path, and the objectguid bytes become the GUID used for import.
            foreach (string path in usersToImport)
            {
                var user = usersToUpdate.Where(a => a.LDAPPath == path).FirstOrDefault();
                if (user != null)
                {
                    foreach (var apg in apgs)
                    {
                        apg.Users.Add(user);
                        if (!user.Partitions.Where(a => a.Id == apg.PartitionId).Any())
                        {
                            user.Partitions.Add(apg.Partition);
                        }
                    }
                    var existingSearchResult = await IOC.R<IADManager>(true).FindUser(configuration, path);
                    UpdateUser(db, configuration, existingSearchResult.GetDirectoryEntry(), ADHelpers.Parse(existingSearchResult), user, customFields);
                    continue;
                }

                var newSearchResult = await IOC.R<IADManager>(true).FindUser(configuration, path);

                if (newSearchResult != null)
                {
                    var userId = new Guid((byte[])newSearchResult.Properties[FIELD_GUID][0]);
                    toUpdate.Add(userId);
                    // User is always null here. AddOrUpdateUsers then looks the user up by GUID,
                    // so a user whose local path is outdated is updated rather than duplicated.
                    searchResults.Add(new Tuple<Guid, SearchResult, User>(userId, newSearchResult, user));
                }
            }

            if (searchResults.Count > 0)
                await this.AddOrUpdateUsers(db, configuration, searchResults, customFields, new List<Guid>());

            await db.SaveChangesAsync();
            return toUpdate;
        }

        /// <summary>
        /// Finds LDAP users with UserSource 1 that have no membership in any live group.
        /// UserDisabled is raised for each of them first, because RaiseUserDisabled reads their
        /// cards by user id, and only then are they soft-deleted using the same condition.
        /// </summary>
        public async Task CleanupUsersWithNoApg(MainDatabaseContext db)
        {
            var userList = await db.Database.SqlQuery<int>($"Select Id from Users u Where UserSource = 1 and DeletedOn is null and (select count(*) from AccessPrivilegeGroupUsers apgu INNER JOIN AccessPrivilegeGroups apg on apg.Id = apgu.AccessPrivilegeGroup_Id where User_Id = u.Id and apg.DeletedOn is null) = 0").ToListAsync();
            foreach (var userId in userList)
                await this.RaiseUserDisabled(db, userId);

            await db.Database.ExecuteSqlCommandAsync(string.Format("Update Users set DeletedOn = GETUTCDATE() Where UserSource = 1 and DeletedOn is null and (select count(*) from AccessPrivilegeGroupUsers apgu INNER JOIN AccessPrivilegeGroups apg on apg.Id = apgu.AccessPrivilegeGroup_Id where User_Id = Users.Id and apg.DeletedOn is null) = 0"));
        }
    }
}
