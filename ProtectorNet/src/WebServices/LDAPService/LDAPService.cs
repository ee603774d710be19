/*
 * Serves the LDAP endpoints for an authenticated admin session. These read the customer's LDAP
 * configuration, list directory attributes and groups, start a sync or refresh, report conflicts,
 * manage credential field configuration items and update the LDAP settings. Database methods open
 * a MainDatabaseContext from the session and look up customer rows by session.CustomerId, while
 * directory work goes through the shared adManager field. Updating settings and forcing a refresh
 * both call adManager.UpdateConfiguration; the settings path calls it only after SaveChanges has
 * stored the new values.
 */
using EntityFramework.Extensions;
using ProtectorNet.AD;
using ProtectorNet.Db;
using ProtectorNet.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ServiceStack.ServiceInterface.ServiceModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.LDAPService
{
    /// <summary>
    /// Every method needs an authenticated session. Those marked RequiresSysAdmin also need a
    /// system administrator, while the configuration read, the group list and the conflict count do
    /// not.
    /// </summary>
    [ServiceStack.ServiceInterface.Authenticate]
    [ServiceDescription("LDAP Service", "Manage ldap related queries")]
    public class LDAPService : HCServiceBase
    {
        /// <summary>
        /// Resolved once, when the service instance is constructed, and used by the directory calls
        /// below.
        /// </summary>
        IADManager adManager = IOC.R<IADManager>(true);
        const string LDAP_FQDN_SETTING = "LDAPFQDN";
        const string LDAP_POLLING_INTERVAL_SETTING = "LDAPPollingTime";

        [ServiceMethodDescription("Get current LDAP Configuration")]
        [ServiceReturnType(typeof(LDAPConfigurationResponse))]
        public object Get(LDAPConfigurationRequest request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session, -1))
            {
                // First throws when no customer row matches session.CustomerId. Include loads the
                // credential configuration items in the same query as the customer, and
                // ADConfiguration is built from that customer inside the using block.
                var customer = db.Customers.Include("LDAPCredentialConfigurationItems").Where(a => a.Id == session.CustomerId).First();
                return new LDAPConfigurationResponse()
                {
                    Configuration = new AD.ADConfiguration(customer)
                };
            }
        }

        [ServiceMethodDescription("Get list of available LDAP Attributes")]
        [ServiceReturnType(typeof(LDAPAttributeResponse))]
        [RequiresSysAdmin]
        public object Get(LDAPAttributeRequest request)
        {
            try
            {
                // Attribute names are sorted with the default string ordering before they are
                // returned.
                var attributes = adManager.FindPossibleAttributesForUser().OrderBy(a => a).ToList();
                return new LDAPAttributeResponse() { Results = attributes };
            }
            catch
            {
                // Any exception from the directory lookup or the sort lands here and becomes an
                // empty list, so a caller sees a failed lookup the same way as one with no
                // attributes.
                return new LDAPAttributeResponse() { Results = new List<String>() };
            }
        }

        [ServiceMethodDescription("Get list of available LDAP Groups")]
        [ServiceReturnType(typeof(LDAPGroupsResponse))]
        public object Get(LDAPGroupsRequest request)
        {
            // request.Filter is passed to the manager unchanged, and the groups it returns are
            // sorted by Name. Unlike the attribute list, a failure here is not caught and reaches
            // the caller.
            var groups = adManager.FindGroups(request.Filter).OrderBy(a => a.Name).ToList();
            return new LDAPGroupsResponse()
            {
                Results = groups
            };
        }

        [ServiceMethodDescription("Force a sync of the LDAP user list")]
        [ServiceReturnType(typeof(LDAPForceSyncResponse))]
        [RequiresSysAdmin]
        public object Post(LDAPForceSyncRequest request)
        {
            var adminSession = this.AdminSession;
            // Starts one full sync without waiting for it. The reply object is the refresh
            // response type, not the sync type named in the attribute.
            adManager.Synchronize(ADSyncMode.FullSync);
            return new LDAPForceRefreshResponse();
        }

        [ServiceMethodDescription("Force a refresh of the LDAP user list")]
        [ServiceReturnType(typeof(LDAPForceRefreshResponse))]
        [RequiresSysAdmin]
        public object Post(LDAPForceRefreshRequest request)
        {
            var adminSession = this.AdminSession;
            // Clears the session customer's cached data before the reload is requested, then
            // passes true to UpdateConfiguration, where the settings update passes false.
            adManager.ClearCache(adminSession.CustomerId);
            adManager.UpdateConfiguration(true);
            return new LDAPForceRefreshResponse();
        }

        [ServiceMethodDescription("Get a count of all current LDAP conflicts")]
        [ServiceReturnType(typeof(LDAPConflictsCountResponse))]
        public object Get(LDAPConflictsCountRequest request)
        {
            // Counts every row the context's LDAPConflicts set yields; this query applies no
            // customer or user filter of its own.
            using (var db = new MainDatabaseContext((IAdminSession)AdminSession, -1))
            {
                return new LDAPConflictsCountResponse() { Result = db.LDAPConflicts.Count() };
            }
        }


        [ServiceMethodDescription("Get a count of all current LDAP conflicts")]
        [ServiceReturnType(typeof(LDAPUserConflictsResponse))]
        [RequiresSysAdmin]
        public object Get(LDAPUserConflictsRequest request)
        {
            using (var db = new MainDatabaseContext(AdminSession, -1))
            {

                // Grouping and the last-name, first-name ordering run in the database. After
                // ToList, each group is mapped in memory to one LDAPConflictByUser holding that
                // user's conflicts. Example: Smith Anna with two conflicts and Brown Carl with one
                // come back as Brown (1 conflict), then Smith (2 conflicts).
                var result = db.LDAPConflicts.GroupBy(a => a.User).Select(a => new { User = a.Key, Conflicts = a.ToList() }).OrderBy(a => a.User.LastName).ThenBy(a => a.User.FirstName).ToList()
                    .Select(a => new LDAPUserConflictsResponse.LDAPConflictByUser()
                    {
                        Id = a.User.Id,
                        FirstName = a.User.FirstName,
                        LastName = a.User.LastName,
                        Conflicts = a.Conflicts.Select(b => new LDAPUserConflictsResponse.LDAPConflict()
                        {
                            LDAPConflictType = b.ConflictType,
                            CardNumber = b.CardNumber,
                            FloorId = b.FloorId,
                            FloorName = b.FloorName,
                            ReaderId = b.ReaderId,
                            ReaderName = b.ReaderName,
                            SiteCode = b.SiteCode
                        }).ToList()
                    }).ToList();
                return new LDAPUserConflictsResponse() { Results = result };
            }
        }

        [ServiceMethodDescription("Add a LDAP User credential field configuration item")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [RequiresSysAdmin]

        public object Post(AddLDAPUserCredentialFieldRequest request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session, -1))
            {
                // The item's fields come straight from the request. It is tied to the session's
                // customer both through CustomerId and by being added to that customer's
                // collection.
                var newConfigurationItem = new LDAPCredentialConfigurationItem()
                {
                    CardField = request.CardField,
                    CredentialMethod = request.CredentialMethod,
                    CredentialType = request.CredentialType,
                    FixedSiteCode = request.FixedSiteCode,
                    PinField = request.PinField,
                    SiteCodeField = request.SiteCodeField,
                    CustomerId=session.CustomerId                                        
                };
                // First throws if the session's customer row is missing, in which case nothing is
                // saved.
                db.Customers.Where(a => a.Id == session.CustomerId).First().LDAPCredentialConfigurationItems.Add(newConfigurationItem);                
                db.SaveChanges();
                // Id is read after SaveChanges, which fills in the key of the inserted row.
                return new GenericAddResponse() { Id = newConfigurationItem.Id };
            }
        }

        [ServiceMethodDescription("Add a LDAP User credential field configuration item, also removes any associated credentials")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [RequiresSysAdmin]
        public object Delete(RemoveLDAPUserCredentialFieldRequest request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session, -1))
            {
                // Starting from the session customer's own items means an id that belongs to
                // another customer is not found and gets the validation error. The associated
                // cards are loaded in the same query.
                var item = db.Customers.Where(a => a.Id == session.CustomerId).SelectMany(a => a.LDAPCredentialConfigurationItems).IncludeProperties("AssociatedCards").Where(a => a.Id == request.Id).FirstOrDefault();
                if (item == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Record Not Found"));
                }
                
                // ToList copies the cards, because removing from the collection while enumerating
                // it would throw. Each card is stamped with the current UTC time as DeletedOn and
                // unlinked from the item, not removed from the database.
                foreach(var card in item.AssociatedCards.ToList())
                {
                    card.DeletedOn = System.DateTime.UtcNow;
                    item.AssociatedCards.Remove(card);
                }
                
                // The card updates and the item removal are written together by one SaveChanges.
                db.LDAPCredentialConfigurationItems.Remove(item);
                db.SaveChanges();
                return new GenericDeleteResponse() { Id = request.Id };
            }
        }

        [RequiresSysAdmin]
        [ServiceStack.ServiceInterface.Authenticate]
        [ServiceMethodDescription("Update LDAP Settings")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateLDAPSettingsRequest request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session, -1))
            {
                // FirstOrDefault plus the null check turns a missing customer into a validation
                // error, where the add method would throw instead.
                var customer = db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefault();
                if (customer == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Record Not Found"));
                }
                // Only a change of FQDN or polling time sets configChanged. PIN size, the
                // authentication and sync flags and the group root OU are overwritten on every
                // call without setting it. Example: sending the stored FQDN and polling time with
                // a new PIN size saves the PIN size and skips the reload.
                var configChanged = false;
                customer.LDAPAutoGeneratedPinSize = request.LDAPAutoGeneratedPinSize;
                customer.AllowLDAPAuthentication = request.AllowLDAPAuthentication;
                customer.AllowLDAPCustomFieldSync = request.AllowLDAPCustomFieldSync;
                customer.AllowLDAPGroupSync = request.AllowLDAPGroupSync;
                if (customer.LDAPFQDN != request.LDAPFQDN)
                {
                    customer.LDAPFQDN = request.LDAPFQDN;
                    configChanged = true;
                }
                customer.LDAPGroupRootOU = request.LDAPGroupRootOU;
                if (customer.LDAPPollingTime != request.LDAPPollingTime)
                {
                    customer.LDAPPollingTime = request.LDAPPollingTime;
                    configChanged = true;
                }
                // changes holds the count SaveChanges reports, and the configuration reload is
                // requested only after the save has returned.
                var changes = db.SaveChanges();
                if (configChanged)
                {
                    adManager.UpdateConfiguration(false);
                }
                return new GenericUpdateResponse() { Changes = changes, Id = customer.Id };
            }
        }
    }
}
