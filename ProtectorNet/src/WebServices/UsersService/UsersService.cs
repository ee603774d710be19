/*
 * Serves the user-management endpoints of an access-control web service: querying, finding,
 * adding, importing, updating and deleting users, managing their credentials and profile images,
 * and keeping saved user templates. Most endpoints first find the user through the customer's
 * non-deleted partitions, keeping only those where the session administrator holds Manage_Users
 * unless the administrator is a system admin. Each request works in its own MainDatabaseContext,
 * and after SaveChanges TriggerDbUser is called once for each partition of the user. Card creation
 * goes through AddCardForUser, which checks or generates PINs and reuses or creates Card rows.
 * Profile images are PNG files on disk named from the user id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using ProtectorNet.APB;
using ProtectorNet.CommServer;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.WebServices.AccessPrivilegeGroupsService;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.WebHost.Endpoints;

namespace ProtectorNet.WebServices.UsersService
{
    /// <summary>
    /// Every endpoint requires an authenticated session, and AdminSession supplies the customer,
    /// administrator, tenant and partition privileges that the queries below filter on.
    /// </summary>
    [Authenticate]
    [ServiceDescription("Users service", "Manage users")]
    public class UsersService : HCServiceBase
    {
        readonly IAPBManager apbManager = IOC.R<IAPBManager>();
        /// <summary>
        /// Tenant-aware cache; Delete(DeleteUser) removes the user's entries and each card's entry
        /// through it, so cached copies do not outlive the deletion.
        /// </summary>
        readonly ITenantCacheClient cacheClient = IOC.R<ITenantCacheClient>();

        /// <summary>
        /// Builds the user query in stages: accessible partitions, their non-deleted users, an
        /// optional custom-field match, then either a free-text filter or a card-number match. It
        /// ends in a paged response sorted by first name and then last name.
        /// </summary>
        [ServiceMethodDescription("Query users")]
        [ServiceReturnType(typeof(GenericPagedResponse<User>))]
        public object Get(QueryUsers request)
        {
            // The permission defaults to Manage_Users, which switches to the full User projection
            // below.
            var perm = (request.Permission ?? Permissions.Manage_Users).ToString();
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // A system admin sees every non-deleted partition of the customer. Anyone else
                // sees only partitions where a PartitionPrivilege links this administrator to the
                // requested permission. Most other endpoints repeat this filter with Manage_Users
                // to guard their user lookup.
                var passRule = db.Partitions.BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any());

                // Narrowing to one partition happens before the join to users, so a user who
                // belongs to several partitions is still found when only one of them is named.
                if (request.PartitionId.HasValue)
                {
                    passRule = passRule.Where(a => a.Id == request.PartitionId);
                }
                // Distinct removes the duplicates produced when one user belongs to several
                // accessible partitions.
                var userqry = passRule
                    .SelectMany(a => a.Users)
                    .FilterSoftDeleted()
                    .Distinct();

                // The custom-field filter applies only when both the field name and the value are
                // given. A name without a value, or a value without a name, is ignored.
                if (!string.IsNullOrEmpty(request.CustomField) && !string.IsNullOrEmpty(request.CustomValue))
                {
                    // Both the stored name and request.CustomField are lower-cased, so the match
                    // ignores case.
                    var customField = request.CustomField.ToLower();
                    // An unknown field name fails the whole query with a validation error naming
                    // CustomField.
                    var cf = db.UserDescriptionFields.Include("FieldOptions").FirstOrDefault(e => e.Name.ToLower() == customField);
                    if (cf == null)
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Custom Field Name", new[] { "CustomField" }));
                    }

                    var customValue = request.CustomValue.ToLower();

                    // Dropdown values are stored as option ids, so the search text is first
                    // matched against option names and, if one contains it, replaced by that
                    // option's id. For example, searching 'red' on a dropdown with option 'Dark
                    // Red' (id 4) filters on stored values containing '4'. Only the first matching
                    // option is used. If no option matches, the raw text is used.
                    if (cf.Type == UserDescriptionType.Dropdown)
                    {
                        var validOption = cf.FieldOptions.FirstOrDefault(e => e.Name.ToLower().Contains(customValue));
                        if (validOption != null)
                        {
                            customValue = validOption.Id.ToString();
                        }
                    }

                    // Keeps users who have a value for this field that contains the search text,
                    // with case ignored.
                    userqry = userqry.Where(e => e.CustomFieldValues.FirstOrDefault(f => f.DescriptionFieldId == cf.Id && f.Value.ToLower().Contains(customValue)) != null);
                }

                // A free-text Filter takes precedence; CardNumber is considered only when Filter
                // is empty.
                if (!string.IsNullOrEmpty(request.Filter))
                {
                    userqry = userqry.OptionalFilter(request.Filter);
                }
                else if (!string.IsNullOrEmpty(request.CardNumber))
                {
                    //checks for the card number and site code of a card separated by '-'
                    //e.g. 123 - 123456789, card number is 123456789, site code is 123
                    int cnum;
                    int scode;
                    // The text is split on '-'. A dash makes the first part the site code and the
                    // second the card number, so '12-3456' finds site 12, card 3456. Parts after
                    // the second are ignored.
                    var sArray = request.CardNumber.Split('-');
                    if (sArray.Length < 2)
                    {
                        // With no dash, a card matches when either its card number or its site
                        // code equals the number, so '123' also finds cards at site 123. Text that
                        // does not parse leaves the query unfiltered.
                        if (int.TryParse(sArray[0], out cnum))
                        {
                            userqry = userqry.Where(a => a.Cards.Where(b => (b.CardNumber == cnum || b.SiteCode == cnum) && b.DeletedOn == null).Any());
                        }
                    }
                    else if (int.TryParse(sArray[1], out cnum) && int.TryParse(sArray[0], out scode))
                    {
                        // Both parts must parse; otherwise no card filter is added and every user
                        // passing the earlier filters is returned.
                        userqry = userqry.Where(a => a.Cards.Where(b => (b.SiteCode == scode && b.CardNumber == cnum && b.DeletedOn == null)).Any());
                    }
                }

                // Any permission other than Manage_Users yields only name, id and customer through
                // UserWrapper, so callers querying under a lesser permission do not receive the
                // full User entity.
                if (perm != Permissions.Manage_Users.ToString())
                {
                    // The projection runs after all filters, so filtering on cards and custom
                    // fields still sees the full user.
                    var users = userqry
                        .Distinct()
                        .Select(qs => new UserWrapper
                          {
                              FirstName = qs.FirstName,
                              LastName = qs.LastName,
                              Id = qs.Id,
                              CustomerId = qs.CustomerId
                          });

                    // Both branches sort by FirstName and then LastName unless the request asks
                    // otherwise.
                    return this.DefaultProjectedPagedResponse<UserWrapper, User>(users, request,
                        new OrderByDefinition(OrderByDirection.Asc, "FirstName"),
                        new OrderByDefinition(OrderByDirection.Asc, "LastName"));
                }
                else
                {
                    return this.DefaultPagedResponse<User>(userqry, request,
                        new OrderByDefinition(OrderByDirection.Asc, "FirstName"),
                        new OrderByDefinition(OrderByDirection.Asc, "LastName"));
                }
                
            }
        }

        /// <summary>
        /// Returns one user visible under the Manage_Users partition filter. Image URLs are filled
        /// in only for profile pictures that exist on disk.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Find a specific user")]
        [ServiceReturnType(typeof(GenericFindResponse<User>))]
        public object Get(FindUser request)
        {
            var perm = Permissions.Manage_Users.ToString();
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // The user must be in at least one partition the administrator manages. A valid id
                // in an inaccessible partition is reported as 'No User Found', the same as a
                // missing one.
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "Id" }));
                }

                // imgPath is the web URL prefix and physicalpath the disk folder. Both gain a
                // tenant subfolder when the session has a non-empty tenant id, matching the folder
                // HandleImages writes to.
                var imgPath = "/content/uploads/userprofilepictures/";
                var tenantDB = "";
                if (session.Tenant.Id != Guid.Empty)
                {
                    tenantDB = session.TenantId;
                    imgPath += session.TenantId + "//";
                }

                var physicalpath = Path.Combine(EndpointHost.VirtualPathProvider.RootDirectory.RealPath, "content\\Uploads\\UserProfilePictures\\", tenantDB);
                // File names follow HandleImages: '{id}.png' for the card holder image and
                // '{id}-1.png' and '{id}-2.png' for the accessory images. For example, user 42 has
                // 42.png, 42-1.png and 42-2.png.
                if (File.Exists(Path.Combine(physicalpath, user.Id + ".png")))
                {
                    user.CardHolderImage = imgPath + user.Id + ".png";
                }

                if (File.Exists(Path.Combine(physicalpath, user.Id + "-1.png")))
                {
                    user.AccessoryImage1 = imgPath + user.Id + "-1.png";
                }

                if (File.Exists(Path.Combine(physicalpath, user.Id + "-2.png")))
                {
                    user.AccessoryImage2 = imgPath + user.Id + "-2.png";
                }

                return new GenericFindResponse<User>(user);
            }
        }


        /// <summary>
        /// Looks up the user only to enforce partition access. The credential list itself is read
        /// directly from Cards by user id, skipping soft-deleted rows.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Query credentials for a specific user")]
        [ServiceReturnType(typeof(GenericFindResponse<CredentialInfo>))]
        public object Get(QueryCredentials request)
        {
            var perm = Permissions.Manage_Users.ToString();
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                        .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                       .SelectMany(a => a.Users)
                       .IncludeProperties("Cards")
                       .FilterSoftDeleted()
                       .Where(a => a.Id == request.UserId)
                       .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "Id" }));
                }

                // A site code of 0 marks a PIN-only credential, the same rule AddCardForUser
                // follows.
                var query = db.Cards.Where(a => a.UserId == user.Id)
                    .FilterSoftDeleted()
                    .Select(b => new CredentialInfo
                    {
                        CardNumber = b.CardNumber,
                        SiteCode = b.SiteCode,
                        PinNumber = b.PinNumber,
                        Type = (b.SiteCode == 0) ? CredentialInfo.CredentialType.PinOnly : CredentialInfo.CredentialType.CardAndPin,
                        Disabled = b.Disabled,
                        Id = b.Id
                    });

                // Sorts by site code and then card number unless the request asks otherwise.
                return this.DefaultPagedResponse(query, request,
                    new OrderByDefinition(OrderByDirection.Asc, "SiteCode"),
                    new OrderByDefinition(OrderByDirection.Asc, "CardNumber"));

            }
        }

        /// <summary>
        /// Replaces a credential rather than editing it in place. The old card is marked deleted,
        /// AddCardForUser stages a record with the new values, and one SaveChanges commits both.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Update a users credential")]
        [ServiceReturnType(typeof(AddCredentialResponse))]
        public object Put(UpdateCredential request)
        {
            var perm = Permissions.Manage_Users.ToString();
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Cards and Partitions are loaded with the user: Cards to find the credential, and
                // Partitions for the triggers sent after saving.
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                        .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                       .SelectMany(a => a.Users)
                       .IncludeProperties("Cards", "Partitions")
                       .FilterSoftDeleted()
                       .Where(a => a.Id == request.UserId)
                       .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "Id" }));
                }



                // The credential must be one of this user's cards, so an id belonging to another
                // user is reported as 'No Credential Found'.
                var card = user.Cards.Where((a) => a.Id == request.Id).FirstOrDefault();
                if (card == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No Credential Found", new[] { "Id" }));
                }

                // The customer's SecureManualPin flag decides whether a PIN-only PIN goes through
                // EnsurePinOnlySelectionIsSecure or only the plain uniqueness check.
                var secureManualPin = (from c in db.Customers
                                       where c.Id == session.CustomerId
                                       select c.SecureManualPin).First();



                Card newCardRecord = null;

                // Starts from the card's current values, so any property missing from the request
                // keeps its value.
                var currentPinNumber = card.PinNumber;
                int newSiteCode = card.SiteCode;
                int newCardNumber = card.CardNumber;

                // Property names match with case ignored. A property that is present but whose
                // value does not parse as an int rejects the whole update.
                if (request.Properties.Where((a) => a.Name.ToLower() == "pinnumber").Any())
                {
                    int newpn;
                    if (!int.TryParse(request.Properties.Where((a) => a.Name.ToLower() == "pinnumber" && a.Value != null).Select((a) => a.Value).First().ToString(), out newpn))
                    {
                        return ReturnValidationError(Request, Response, request,
                                                    new ValidationResult("Invalid Pin Number Specified", new[] { "PinNumber" }));
                    }

                    currentPinNumber = newpn;
                }

                // Card number and site code can change only on a card whose site code is non-zero.
                // A PIN-only card (site code 0) keeps both at zero, so only its PIN can change.
                if (newSiteCode != 0)
                {
                    if (request.Properties.Where((a) => a.Name.ToLower() == "cardnumber").Any())
                    {
                        int newcn;
                        if (!int.TryParse(request.Properties.Where((a) => a.Name.ToLower() == "cardnumber" && a.Value != null).Select((a) => a.Value).First().ToString(), out newcn))
                        {
                            return ReturnValidationError(Request, Response, request,
                                                        new ValidationResult("Invalid Card Number Specified", new[] { "PinNumber" }));
                        }

                        newCardNumber = newcn;
                    }
                }

                // This test uses the site code before it is overwritten below. A card-and-PIN card
                // can therefore be given site code 0, and it then becomes PIN-only, because the
                // call below passes 0 for the card number as well.
                if (newSiteCode != 0)
                {
                    if (request.Properties.Where((a) => a.Name.ToLower() == "sitecode").Any())
                    {
                        int newsc;
                        if (!int.TryParse(request.Properties.Where((a) => a.Name.ToLower() == "sitecode" && a.Value != null).Select((a) => a.Value).First().ToString(), out newsc))
                        {
                            return ReturnValidationError(Request, Response, request,
                                                        new ValidationResult("Invalid Site Code Specified", new[] { "PinNumber" }));
                        }

                        newSiteCode = newsc;
                    }
                }



                // The old card is marked deleted before the new record is staged. If
                // AddCardForUser fails, the method returns before SaveChanges, and the disposed
                // context drops the pending deletion.
                card.DeletedOn = DateTime.UtcNow;

                // A PIN is always passed here, so AddCardForUser checks it instead of generating
                // one.
                var res = AddCardForUser(db, session, user, secureManualPin, ((newSiteCode == 0) ? 0 : newSiteCode), ((newSiteCode == 0) ? 0 : newCardNumber), currentPinNumber, out newCardRecord);
                if (res != ValidationResult.Success)
                {
                    return ReturnValidationError(Request, Response, request, res);
                }

                db.SaveChanges();

                // Each partition of the user is notified with Updated only after the save
                // succeeds.
                foreach (var ag in user.Partitions)
                {
                    IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag.Id, user, UserDbTriggers.Updated);
                }

                // The response reports the values of the record AddCardForUser returned, not the
                // values in the request.
                return new AddCredentialResponse
                {
                    UserId = user.Id,
                    Credential = new CredentialInfo
                    {
                        Id = newCardRecord.Id,
                        CardNumber = newCardRecord.CardNumber,
                        SiteCode = newCardRecord.SiteCode,
                        PinNumber = newCardRecord.PinNumber,
                        Type = ((newCardRecord.SiteCode == 0) ? CredentialInfo.CredentialType.PinOnly : CredentialInfo.CredentialType.CardAndPin)
                    }
                };

            }
        }


        /// <summary>
        /// Applies a property bag to a user: ordinary properties through ModelBinder.Bind, and
        /// properties named 'Custom_&lt;field&gt;' as custom field values. Every rejection returns
        /// before SaveChanges, so a refused request leaves the database unchanged.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Update a user")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateUser request)
        {
            var perm = Permissions.Manage_Users.ToString();
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Partitions are loaded for the Updated triggers sent after saving.
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .IncludeProperties("Partitions")
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "Id" }));
                }

                // The IsMaster check looks only at the property name, so a non-sysadmin cannot
                // send IsMaster even with its current value.
                if (request.Properties.Any(a => string.Equals(a.Name, "IsMaster", StringComparison.CurrentCultureIgnoreCase)) && !session.IsSysAdmin)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Only System Admins can update the master privilege"));
                }


                // LDAP-sourced users keep the names they get from LDAP, so FirstName or LastName
                // in the request is refused for them.
                if (user.UserSource == ObjectSource.LDAP)
                {
                    if (request.Properties.Any(a => string.Equals(a.Name, "FirstName", StringComparison.CurrentCultureIgnoreCase)) 
                        || request.Properties.Any(a => string.Equals(a.Name, "LastName", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Username must be changed through LDAP."));
                    }
                }

                // The source is compared before and after binding because UserSource may itself be
                // one of the bound properties. Any change into or out of LDAP is refused; changes
                // between other sources pass.
                var origSource = user.UserSource;

                // Custom_ properties are left out here and handled by the loop below.
                ModelBinder.Bind(user, request.Properties.Where(a => !a.Name.StartsWith("Custom_")).ToArray());

                var newSource = user.UserSource;
                if (origSource != newSource)
                {
                    if (origSource == ObjectSource.LDAP || newSource == ObjectSource.LDAP)
                    {
                        return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Changing the UserSource of an LDAP user is not supported", new[] { "UserSource" }));
                    }
                }

                foreach (var cf in request.Properties.Where(a => a.Name.StartsWith("Custom_")))
                {
                    // The prefix is removed and the rest is matched to a customer field name with
                    // case ignored. For example, 'Custom_Department' finds a field named
                    // 'department'. An unknown name rejects the request.
                    string modName = cf.Name.Replace("Custom_", "");

                    var record = (from c in db.UserDescriptionFields.BindCustomer(session.CustomerId).IncludeProperties("FieldValues", "FieldOptions").FilterSoftDeleted()
                                  where
                                      c.Name.ToLower() == modName.ToLower()
                                  select c).FirstOrDefault();

                    if (record == null)
                    {
                        return ReturnValidationError(Request, Response, request,
                                                    new ValidationResult(string.Format("Invalid Custom Field Specified: {0}", cf.Name)));
                    }

                    //If user source is ldap and field is mapped don't allow manual changes
                    if (user.UserSource == ObjectSource.LDAP && !string.IsNullOrEmpty(record.MappedToLDAPField))
                    {
                        //Skip the above validations due to mapped fields having no formatString
                    }
                    else
                    {
                        // A null or empty value clears the field. This is refused for a mandatory
                        // field; otherwise the user's existing value row, if any, is removed from
                        // both the field's collection and the set.
                        if (cf.Value == null || string.IsNullOrEmpty(cf.Value.ToString()))
                        {

                            if (record.Mandatory)
                            {
                                return ReturnValidationError(Request, Response, request,
                                                             new ValidationResult(string.Format("Custom Field '{0}' is a mandatory field.", record.Name), new[] { cf.Name }));
                            }

                            var fval = record.FieldValues.Where((a) => a.UserId == user.Id).FirstOrDefault();
                            if (fval != null)
                            {
                                record.FieldValues.Remove(fval);
                                db.UserDescriptionFieldValues.Remove(fval);
                            }
                        }
                        else
                        {
                            // String fields with a FormatString must match it as a regular
                            // expression. Regex.Match succeeds on a match anywhere in the value,
                            // so an unanchored pattern needs to match only part of it.
                            if (record.Type == UserDescriptionType.String && !string.IsNullOrEmpty(record.FormatString) && !Regex.Match(cf.Value.ToString(), record.FormatString).Success)
                            {
                                return ReturnValidationError(Request, Response, request,
                                                             new ValidationResult(string.Format("Custom Field '{0}' does not match required format.", record.Name), new[] { cf.Name }));
                            }

                            // A dropdown value must be the id of one of the field's options.
                            if (record.Type == UserDescriptionType.Dropdown && record.FieldOptions.FirstOrDefault(e => e.Id == Convert.ToInt32(cf.Value)) == null)
                            {
                                return ReturnValidationError(Request, Response, request,
                                                             new ValidationResult(string.Format("Custom Field '{0}' value is not a valid dropdown option", record.Name), new[] { cf.Name }));
                            }

                            //add or update field
                            var val = record.FieldValues.Where((a) => a.UserId == user.Id).FirstOrDefault();
                            // The first value row for this user is overwritten; if none exists, a
                            // new row is added for the user and field.
                            if (val != null)
                            {
                                val.Value = cf.Value.ToString();
                            }
                            else
                            {
                                var newVal = new UserDescriptionFieldValue
                                {
                                    User = user,
                                    Value = cf.Value.ToString(),
                                    DescriptionField = record
                                };


                                db.UserDescriptionFieldValues.Add(newVal);
                            }

                        }

                    }




                }


                // The change list is gathered before SaveChanges, while the context still tracks
                // the user's pending modifications.
                AdminLogFactory.UserActivity(db, ActivityType.Modify, session, user, FindChanges<User, int>(db, user.Id, a => a.Entity.Id));


                // Saving and the Updated triggers happen only when Validate accepts the bound
                // user.
                if (Validate(user))
                {
                    int result = db.SaveChanges();

                    foreach (var ep in user.Partitions)
                    {
                        IOC.R<ILinkingManager>().TriggerDbUser(session, db, ep.Id, user, UserDbTriggers.Updated);
                    }

                    return new GenericUpdateResponse
                    {
                        Changes = result,
                        Id = request.Id
                    };
                }

                return null;
            }
        }

        /// <summary>
        /// Either soft-deletes the user outright or, when the administrator lacks Manage_Users on
        /// some of the user's partitions, only detaches the user from the partitions the
        /// administrator does manage.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Delete a user")]
        [ServiceReturnType(typeof(GenericDeleteRequest))]
        public object Delete(DeleteUser request)
        {
            var perm = Permissions.Manage_Users.ToString();
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Cards, Partitions and access groups are loaded because both delete paths and the
                // cache cleanup walk them.
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .IncludeProperties("Cards", "Partitions", "AccessPrivillegeGroups")
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "Id" }));
                }

                // LDAP users can be removed only through LDAP, whatever the administrator's
                // rights.
                if (user.UserSource == ObjectSource.LDAP)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("User must be deleted through LDAP."));
                }

                var restricted = false;
                var allowedPartitions = new List<int>();
                // For a non-sysadmin, each partition of the user is checked against the session's
                // own partition permissions. Example: the user is in partitions 1 and 2 and the
                // administrator holds Manage_Users only on 1, so allowedPartitions is [1] and
                // restricted becomes true. System admins skip this and are never restricted.
                if (!session.IsSysAdmin)
                {
                    foreach (var pa in user.Partitions)
                    {
                        if (session.Partitions.Where(a => a.Id == pa.Id && a.Permissions.Contains(Permissions.Manage_Users.ToString())).Any())
                        {
                            allowedPartitions.Add(pa.Id);
                        }
                        else
                        {
                            restricted = true;
                        }
                    }
                }

                if (!restricted)
                {
                    // Full delete: the cards are soft-deleted along with the user, the profile
                    // image files are removed, and a Delete activity is logged.
                    foreach (var crd in user.Cards)
                    {
                        crd.DoSoftDelete();
                    }

                    user.DoSoftDelete();

                    DeleteUserProfileImages(session, user.Id);

                    AdminLogFactory.UserActivity(db, ActivityType.Delete, session, user);
                }
                else
                {
                    // Restricted delete: the user leaves each allowed partition and every
                    // non-deleted access privilege group in it. The user record and its cards stay
                    // active.
                    foreach (var toRemove in allowedPartitions)
                    {
                        // First() always finds a partition here, because allowedPartitions was
                        // built from the ids in this same user.Partitions list.
                        var part = user.Partitions.Where(a => a.Id == toRemove).First();
                        var accessGroups = db.AccessPrivilegeGroups.Where(a => a.DeletedOn == null && a.PartitionId == part.Id).ToList();

                        // Removing the user from part.Users ends the many-to-many link, and EF
                        // deletes the join row on SaveChanges.
                        part.Users.Remove(user);

                        foreach (var ag in accessGroups)
                        {
                            user.AccessPrivillegeGroups.Remove(ag);
                        }
                    }
                }

                db.SaveChanges();

                // A restricted delete sends Updated only to the partitions the user left. A full
                // delete sends Deleted to every partition the user is still in.
                if (restricted)
                {
                    foreach (var ag in allowedPartitions)
                    {
                        IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag, user, UserDbTriggers.Updated);
                    }
                }
                else
                {
                    foreach (var ep in user.Partitions)
                    {
                        IOC.R<ILinkingManager>().TriggerDbUser(session, db, ep.Id, user, UserDbTriggers.Deleted);
                    }
                }



                // Cache entries for the user, for its card list, and for each card keyed by site
                // code and card number are dropped in both cases.
                cacheClient.Remove("Comm::User::" + user.Id + "::Cards");
                foreach (var uc in user.Cards)
                {
                    cacheClient.Remove("Comm::Card::" + uc.SiteCode + "::" + uc.CardNumber);
                }
                cacheClient.Remove("Comm::User::" + user.Id);

                return new GenericDeleteResponse();
            }
        }


        /// <summary>
        /// Removes the user's image files from the tenant's picture folder: every '{id}-*.png' and
        /// then '{id}.png'. For user 42 that covers 42-1.png and 42-2.png but not 420-1.png. A
        /// missing folder means there is nothing to delete, and errors deleting a single file are
        /// swallowed so the user deletion still completes.
        /// </summary>
        private void DeleteUserProfileImages(ITenantConfig config, int userId)
        {
            var tenantDB = "";
            if (config.Tenant.Id != Guid.Empty)
            {
                tenantDB = config.TenantId;
            }

            //Currently we are just storing the image file on the local file system.
            var physicalpath = Path.Combine(EndpointHost.VirtualPathProvider.RootDirectory.RealPath, "content\\Uploads\\UserProfilePictures\\", tenantDB);
            if (!Directory.Exists(physicalpath))
            {
                return;
            }

            var dir = new DirectoryInfo(physicalpath);


            foreach (var item in dir.GetFiles(string.Format("{0}-*.png", userId)).ToList())
            {
                try
                {
                    File.Delete(item.FullName);
                }
                catch { }
            }

            var currentFile = Path.Combine(physicalpath, userId + ".png");
            if (File.Exists(currentFile))
            {
                try
                {
                    File.Delete(currentFile);
                }
                catch { }
            }
        }


        /// <summary>
        /// Imports many user records, saving each one on its own. The response lists, by RecordId,
        /// which records succeeded and which failed, with the first error found for each failure.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Import Users")]
        [ServiceReturnType(typeof(ImportUsersResponse))]
        public object Post(ImportUsers request)
        {
            // Check our administrator has access to the partitions the user is assigned to
            var session = this.AdminSession;

            var response = new ImportUsersResponse();

            //Filter access groups
            //1. Check validity of access groups
            //2. Check permissions against those access groups
            var selectedGroups = new List<AccessPrivilegeGroup>();

            using (var db = new MainDatabaseContext(session))
            {
                // Access group ids from all records are gathered so that one query can check them
                // for the whole import.
                var accessGroupsSelected = request.UserRecords.SelectMany((a) => a.AccessGroups).Distinct().ToList();

                // Only non-deleted, non-LDAP groups in partitions the administrator can manage are
                // kept. Any other requested id is dropped from every record without an error.
                selectedGroups = db.AccessPrivilegeGroups.FilterByPartitionAccess(session, Permissions.Manage_Users)
                    .FilterSoftDeleted()
                    .Where(a => accessGroupsSelected.Contains(a.Id) && a.GroupSource != ObjectSource.LDAP)
                    .ToList();
            }



            foreach (var user in request.UserRecords)
            {
                // A fresh context for each record means a failed record's pending entities cannot
                // be saved along with the next record.
                using (var db = new MainDatabaseContext(session))
                {
                    // A record's partitions are replaced by the partitions of its accepted access
                    // groups. A record whose groups were all dropped ends up with none and fails
                    // the partition check in _AddUserToDb.
                    user.Partitions = selectedGroups.Where((b) => user.AccessGroups.Contains(b.Id)).Select((a) => a.PartitionId).Distinct().ToList();


                    User usr;

                    var vc = new ValidationContext(user, null, null);
                    
                    // The master check comes first, so a non-sysadmin's master record never adds
                    // anything to the context. _AddUserToDb is told not to save; saving happens
                    // below only after both checks pass.
                    ValidationResult recordError = (user.IsMaster && !session.IsSysAdmin)
                        ? new ValidationResult("Only System Admins can create master users")
                        : _AddUserToDb(user, db, out usr, false);


                    var res = new List<ValidationResult>();

                    // The record's own Validate results are also collected, and the first
                    // non-success result becomes the record's failure.
                    res.AddRange(user.Validate(vc));


                    if (recordError == ValidationResult.Success)
                    {
                        if (!res.Where((a) => a != ValidationResult.Success).Any())
                        {
                            try
                            {
                                // SaveChanges errors are recorded against this record instead of
                                // stopping the import. Entity validation errors report only the
                                // first property error; any other exception reports its message.
                                db.SaveChanges();
                                response.Successfull.Add(user.RecordId);
                            }
                            catch (DbEntityValidationException validationError)
                            {
                                if (validationError.EntityValidationErrors != null && validationError.EntityValidationErrors.Count() > 0)
                                {
                                    response.Failed.Add(user.RecordId, validationError.EntityValidationErrors.SelectMany((a) => a.ValidationErrors).Select((b) => new ValidationResult(b.ErrorMessage, new[] { b.PropertyName })).First());
                                }
                                else
                                {
                                    response.Failed.Add(user.RecordId, new ValidationResult(validationError.Message));
                                }

                            }
                            catch (Exception exp)
                            {
                                response.Failed.Add(user.RecordId, new ValidationResult(exp.Message));
                            }
                        }
                        else
                        {
                            response.Failed.Add(user.RecordId, res.First((a) => a != ValidationResult.Success));
                        }


                    }
                    else
                    {
                        response.Failed.Add(user.RecordId, recordError);
                    }

                }
            }

            return response;
        }




        /// <summary>
        /// Creates one user with partitions, access groups, credentials, custom fields and up to
        /// three profile images.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Add a User")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddUser request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // The master check runs before image decoding and before any database work.
                if (request.IsMaster && !session.IsSysAdmin)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Only System Admins can create master users"));
                }

                Image cardHolderImage = null;
                Image accessory1Image = null;
                Image accessory2Image = null;

                // Images are decoded before any database work, so a bad image rejects the request
                // before the user exists. The error names the property that held the bad image.
                if (!string.IsNullOrEmpty(request.CardHolderImage))
                {
                    try
                    {
                        cardHolderImage = new Bitmap(GetImage(request.CardHolderImage));
                    }
                    catch (Exception exp)
                    {
                        return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Invalid Image: " + exp.Message, new[] { "CardHolderImage" }));
                    }
                }


                if (!string.IsNullOrEmpty(request.AccessoryImage1))
                {
                    try
                    {
                        accessory1Image = new Bitmap(GetImage(request.AccessoryImage1));
                    }
                    catch (Exception exp)
                    {
                        return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Invalid Image: " + exp.Message, new[] { "AccessoryImage1" }));
                    }
                }

                if (!string.IsNullOrEmpty(request.AccessoryImage2))
                {
                    try
                    {
                        accessory2Image = new Bitmap(GetImage(request.AccessoryImage2));
                    }
                    catch (Exception exp)
                    {
                        return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Invalid Image: " + exp.Message, new[] { "AccessoryImage2" }));
                    }
                }

                User user = null;
                // With doSave set to true, _AddUserToDb saves the user, so user.Id is set before
                // the images are written under that id.
                var result = _AddUserToDb(request, db, out user, true);

                if (result != ValidationResult.Success)
                {
                    return ReturnValidationError(Request, Response, request, result);
                }

                if (user != null)
                {
                    // Images are written to disk only after the user exists, and then every
                    // assigned partition gets an Added trigger.
                    HandleImages(session, user.Id, cardHolderImage, accessory1Image, accessory2Image);



                    foreach (var ag in user.Partitions)
                    {
                        IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag.Id, user, UserDbTriggers.Added);
                    }

                    return new GenericAddResponse { Id = user.Id };
                }
                else
                {
                    // This exception is reached only if _AddUserToDb reports success without
                    // setting user.
                    throw new InvalidOperationException("User Not Created");
                }
            }
        }

        /// <summary>
        /// Decodes a base64 image string, which may be a data URI. Everything after the first
        /// 'base64,' is decoded, so 'data:image/png;base64,iVBOR...' decodes 'iVBOR...'. Payloads
        /// over 5,000,000 bytes after decoding are refused with an InvalidOperationException.
        /// Malformed base64 throws from Convert, and callers report it as an invalid image.
        /// </summary>
        private Image GetImage(string data)
        {
            var tmp = data.IndexOf("base64,");
            var newStr = data.Substring(tmp + 7);
            var bytes = Convert.FromBase64String(newStr);
            if (bytes.Length > 5000000)
            {
                throw new InvalidOperationException(string.Format("Image Exceeds {0}MB", 5));
            }

            using (var ms = new MemoryStream(bytes, 0, bytes.Length))
            {
                ms.Write(bytes, 0, bytes.Length);

                return Image.FromStream(ms, true);
            }

        }

        /// <summary>
        /// Writes each non-null image as a PNG into the tenant's profile picture folder, creating
        /// the folder if needed. The names '{id}.png', '{id}-1.png' and '{id}-2.png' are the ones
        /// FindUser, AddUserImage, RemoveUserImage and DeleteUserProfileImages look for.
        /// </summary>
        private void HandleImages(ITenantConfig config, int userid, Image cardHolderImage, Image accessoryImage, Image accessory2Image)
        {

            var tenantDB = "";
            if (config.Tenant.Id != Guid.Empty)
            {
                tenantDB = config.TenantId;
            }

            //Currently we are just storing the image file on the local file system.
            var physicalpath = Path.Combine(EndpointHost.VirtualPathProvider.RootDirectory.RealPath, "content\\Uploads\\UserProfilePictures\\", tenantDB);
            if (!Directory.Exists(physicalpath))
            {
                Directory.CreateDirectory(physicalpath);
            }

            if (cardHolderImage != null)
            {
                var imgsavepath = Path.Combine(physicalpath, userid + ".png");
                cardHolderImage.Save(imgsavepath, ImageFormat.Png);
            }

            if (accessoryImage != null)
            {
                var imgsavepath1 = Path.Combine(physicalpath, userid + "-1.png");
                accessoryImage.Save(imgsavepath1, ImageFormat.Png);
            }

            if (accessory2Image != null)
            {
                var imgsavepath2 = Path.Combine(physicalpath, userid + "-2.png");
                accessory2Image.Save(imgsavepath2, ImageFormat.Png);
            }
        }


        /// <summary>
        /// Checks an AddUser request and stages the new user, its partitions, access groups, cards
        /// and custom field values in the given context, saving only when doSave is true. The
        /// checks run in order and the first failure is returned. By then the user may already be
        /// added to the context and user may be non-null, so callers must not save after a failure.
        /// </summary>
        private ValidationResult _AddUserToDb(AddUser request, MainDatabaseContext db, out User user, bool doSave = true)
        {
            var session = AdminSession;
            user = null;

            if (request.Partitions == null || request.Partitions.Count == 0)
            {
                return new ValidationResult("At least one partition must be selected", new[] { "Partitions" });
            }


            // Read up front because each card added below needs the customer's SecureManualPin
            // flag.
            var secureManualPin = (from c in db.Customers
                                   where c.Id == session.CustomerId
                                   select c.SecureManualPin).First();

            // The security level must belong to the customer and be enabled.
            var hc = db.SecurityLevels
                .BindCustomer(session.CustomerId)
                .Where(a => a.Disabled == false && a.Id == request.SecurityLevelId).FirstOrDefault();
            if (hc == null)
            {
                return new ValidationResult("Invalid Crisis Level Specified", new[] { "SecurityLevelId" });
            }



            // The new user takes the request's flags, dates, source and alternate ids. Its
            // creation is logged before the partitions are checked.
            user = new User(session.CustomerId, request.FirstName, request.LastName)
                            {
                                IsMaster = request.IsMaster,
                                IsSecurity = request.IsSecurity,
                                IsSupervisor = request.IsSupervisor,
                                HandicapOpener = request.HandicapOpener,
                                FirstCardInEnabled = request.FirstCardInEnabled,
                                CanDisengageEmergencyAlarm = request.CanDisengageEmergencyAlarm,
                                CanTripleSwipe = request.CanTripleSwipe,
                                StartedOn = request.StartedOn,
                                ExpiresOn = request.ExpiresOn,
                                SecurityLevel = hc,
                                UserSource = request.UserSource,
                                AlternateId1 = request.AlternateId1,
                                AlternateId2 = request.AlternateId2
                            };

            db.Users.Add(user);

            AdminLogFactory.UserActivity(db, ActivityType.Add, session, user);

            // Partitions are loaded once, and every requested id must be among them. A single
            // inaccessible or deleted id fails the request, and each accepted partition is logged.
            var allowedPartitions = db.Partitions
                    .FilterPartitionByAccess(session, Permissions.Manage_Users)
                    .FilterSoftDeleted()
                    .Where(a => request.Partitions.Contains(a.Id))
                    .ToList();

            foreach (var pa in request.Partitions)
            {
                var partition = allowedPartitions.Where(a => a.Id == pa).FirstOrDefault();
                if (partition == null)
                {
                    return new ValidationResult(string.Format("Invalid Partition Specified: {0}", pa));
                }

                user.Partitions.Add(partition);

                AdminLogFactory.PartitionAssignmentActivity(db, ActivityType.AddUser, session, user, partition);
            }

            // Access groups must be accessible, non-deleted and in one of the requested
            // partitions. Their readers and floors are loaded for the overlap checks below.
            var allowedGroups = db.AccessPrivilegeGroups
                .IncludeProperties("Partition", "ReadersAssigned", "FloorsAssigned")
                .FilterByPartitionAccess(session, Permissions.Manage_Users)
                .FilterSoftDeleted()
                .Where(a => request.AccessGroups.Contains(a.Id) && request.Partitions.Contains(a.PartitionId))
                .ToList();




            foreach (var pa in request.AccessGroups)
            {
                var accessgroup = allowedGroups.Where(a => a.Id == pa).FirstOrDefault();
                if (accessgroup == null)
                {
                    return new ValidationResult(string.Format("Invalid Access Privilege Group Specified: {0}", pa));
                }

                //Prevent a user from overlapping readers and floors
                var rchk = allowedGroups
                    .SelectMany(apg => apg.ReadersAssigned, (apg, r) => new { apg, r })
                    .GroupBy(a => a.r.ReaderId, a => a.r)
                    .Select(rgrouped => new
                    {
                        readerIds = rgrouped.Count()
                    })
                    .Where(a => a.readerIds > 1)
                    .FirstOrDefault();

                // rchk counts, across all of allowedGroups rather than just the current group, how
                // many reader assignments share each ReaderId, and any count above 1 fails. For
                // example, groups 3 and 5 both assigning reader 7 give a count of 2. The result is
                // the same on every pass of the loop. The floor check below works the same way
                // with FloorId.
                if (rchk != null)
                {
                    return new ValidationResult(string.Format("Invalid Access Privilege Groups specified. Cannot add a user to multiple access groups containing same reader"));
                }

                var rfloors = allowedGroups
                    .SelectMany(apg => apg.FloorsAssigned, (apg, r) => new { apg, r })
                    .GroupBy(a => a.r.FloorId, a => a.r)
                    .Select(rgrouped => new
                    {
                        floorIds = rgrouped.Count()
                    })
                    .Where(a => a.floorIds > 1)
                    .FirstOrDefault();

                if (rfloors != null)
                {
                    return new ValidationResult(string.Format("Invalid Access Privilege Groups specified. Cannot add a user to multiple access groups containing same floor"));
                }


                AdminLogFactory.AccessGroupAssignmentActivity(db, ActivityType.AddUser, session, user, accessgroup);
                user.AccessPrivillegeGroups.Add(accessgroup);
            }



            // CardComparer collapses duplicate cards in the request before AddCardForUser sees
            // them. Each staged card is logged as AddCredential.
            foreach (var card in request.Cards.Distinct(new CardComparer()))
            {
                Card cardrecord;
                var res = AddCardForUser(db, session, user, secureManualPin, card.SiteCode, card.CardNumber, card.PinNumber, out cardrecord);
                if (res != ValidationResult.Success)
                {
                    return res;
                }

                AdminLogFactory.UserActivity(db, ActivityType.AddCredential, session, user, null, cardrecord);
            }

            // Mandatory fields are checked by name before any value is checked. Checkbox fields
            // are exempt, so a mandatory checkbox may be left out. Error member names use a 'cf_'
            // prefix.
            var customNames = request.CustomFields.Select((e) => e.Name.ToLower()).ToArray();

            var missingMandatory = db.UserDescriptionFields
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .Where(a => a.Mandatory && a.Type != UserDescriptionType.Checkbox && !customNames.Contains(a.Name.ToLower())).Select(e => e.Name).ToList();

            if (missingMandatory.Count > 0)
            {
                return new ValidationResult(string.Format("The following custom fields are missing but mandatory: {0}", string.Join(", ", missingMandatory)), missingMandatory.Select((e) => "cf_" + e).ToArray());
            }


            foreach (var cf in request.CustomFields)
            {
                // Each field is looked up again, with its options, among the customer's
                // non-deleted fields, with case ignored. An unknown name fails the request.
                var record = (from c in db.UserDescriptionFields.BindCustomer(session.CustomerId).Include("FieldOptions").FilterSoftDeleted()
                              where c.Name.ToLower() == cf.Name.ToLower()
                              select c).FirstOrDefault();

                if (record == null)
                {
                    return new ValidationResult(string.Format("Invalid Custom Field Specified: {0}", cf.Name));
                }

                // A mandatory field sent with an empty value also fails.
                if (record.Mandatory && string.IsNullOrEmpty(cf.Value))
                {
                    return new ValidationResult(string.Format("Custom Field '{0}' is a mandatory field.", cf.Name), new[] { "cf_" + cf.Name });
                }


                if (record.Type == UserDescriptionType.String && !string.IsNullOrEmpty(record.FormatString) && !Regex.Match(cf.Value.ToString(), record.FormatString).Success)
                {
                    return new ValidationResult(string.Format("Custom Field '{0}' does not match required format.", record.Name), new[] { "cf_" + cf.Name });
                }

                // Only a value that parses as an int is checked against the dropdown's option ids.
                if (record.Type == UserDescriptionType.Dropdown)
                {
                    var intval = 0;
                    if (int.TryParse(cf.Value, out intval) && record.FieldOptions.FirstOrDefault(e => e.Id == intval) == null) {
                        return new ValidationResult(string.Format("Custom Field '{0}' value is not a valid dropdown option.", record.Name), new[] { "cf_" + cf.Name });
                    }
                }


                // Values are stored as given, so a dropdown value is its option id as text, which
                // is what the QueryUsers dropdown search matches.
                var newVal = new UserDescriptionFieldValue
                {
                    User = user,
                    Value = cf.Value,
                    DescriptionField = record
                };

                db.UserDescriptionFieldValues.Add(newVal);
            }


            // With doSave set to false, the caller decides when to save, as ImportUsers does after
            // its own checks.
            if (doSave)
            {
                db.SaveChanges();
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Marks one of the user's active cards, chosen by site code and card number, as disabled.
        /// The card stays assigned and can be re-enabled through EnableCredentialRequest.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Disable a users credential")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Post(DisableCredentialRequest request)
        {
            var session = AdminSession;
            var perm = Permissions.Manage_Users.ToString();
            using (var db = new MainDatabaseContext(session))
            {
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .IncludeProperties("Cards", "Partitions")
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.UserId)
                .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "UserId" }));
                }

                // Only the user's own non-deleted cards are searched, so a card held by another
                // user is reported as not found.
                var card = (from uc in user.Cards
                            where uc.SiteCode == request.SiteCode && uc.CardNumber == request.CardNumber && uc.DeletedOn == null
                            select uc).FirstOrDefault();

                if (card == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                               new ValidationResult("No Credential Found", new[] { "SiteCode", "CardNumber" }));
                }

                card.Disabled = true;

                AdminLogFactory.UserActivity(db, ActivityType.DisableCredential, session, user, null, card);


                var result = db.SaveChanges();

                foreach (var ag in user.Partitions)
                {
                    IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag.Id, user, UserDbTriggers.Updated);
                }

                // Id is the card's id, and Changes is the count SaveChanges returned.
                return new GenericUpdateResponse
                {
                    Id = card.Id,
                    Changes = result
                };
            }
        }

        /// <summary>
        /// Reverse of the disable endpoint: clears Disabled on the matching active card, logs it,
        /// saves, and sends Updated to each partition.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Enable a users credential (if disabled)")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Post(EnableCredentialRequest request)
        {
            var session = AdminSession;
            var perm = Permissions.Manage_Users.ToString();
            using (var db = new MainDatabaseContext(session))
            {
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .IncludeProperties("Partitions")
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .IncludeProperties("Cards", "Partitions")
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.UserId)
                    .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "UserId" }));
                }

                var card = (from uc in user.Cards
                            where uc.SiteCode == request.SiteCode && uc.CardNumber == request.CardNumber && uc.DeletedOn == null
                            select uc).FirstOrDefault();

                if (card == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                               new ValidationResult("No Credential Found", new[] { "SiteCode", "CardNumber" }));
                }

                card.Disabled = false;

                AdminLogFactory.UserActivity(db, ActivityType.EnableCredential, session, user, null, card);


                var result = db.SaveChanges();
                foreach (var ag in user.Partitions)
                {
                    IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag.Id, user, UserDbTriggers.Updated);
                }

                return new GenericUpdateResponse
                {
                    Id = card.Id,
                    Changes = result
                };
            }
        }


        /// <summary>
        /// Adds a credential through AddCardForUser. A null PinNumber makes it generate a PIN, and
        /// SiteCode and CardNumber both 0 make the credential PIN-only. The response echoes the
        /// stored values, including any generated PIN.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Add credential to a User")]
        [ServiceReturnType(typeof(AddCredentialResponse))]
        public object Post(AddCredentialRequest request)
        {
            var session = AdminSession;
            var perm = Permissions.Manage_Users.ToString();
            using (var db = new MainDatabaseContext(session))
            {
                var secureManualPin = (from c in db.Customers
                                       where c.Id == session.CustomerId
                                       select c.SecureManualPin).First();

                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .IncludeProperties("Partitions")
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.UserId)
                    .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "UserId" }));
                }

                Card cardrecord;
                var res = AddCardForUser(db, session, user, secureManualPin, request.SiteCode, request.CardNumber, request.PinNumber, out cardrecord);

                if (res != ValidationResult.Success)
                {
                    return ReturnValidationError(Request, Response, request, res);
                }

                AdminLogFactory.UserActivity(db, ActivityType.AddCredential, session, user, null, cardrecord);
                db.SaveChanges();

                foreach (var ag in user.Partitions)
                {
                    IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag.Id, user, UserDbTriggers.Updated);
                }

                return new AddCredentialResponse
                {
                    UserId = user.Id,
                    Credential = new CredentialInfo
                    {
                        Id = cardrecord.Id,
                        CardNumber = cardrecord.CardNumber,
                        SiteCode = cardrecord.SiteCode,
                        PinNumber = cardrecord.PinNumber,
                        Type = ((cardrecord.SiteCode == 0) ? CredentialInfo.CredentialType.PinOnly : CredentialInfo.CredentialType.CardAndPin)
                    }
                };
            }
        }

        /// <summary>
        /// Stores one profile image for the user and returns its web path. ImageType picks the file
        /// name, and an existing file is replaced only when OverwriteExisting is set.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Add Image to a user")]
        [ServiceReturnType(typeof(AddUserImageResponse))]
        public object Post(AddUserImage request)
        {
            var session = AdminSession;
            var perm = Permissions.Manage_Users.ToString();
            using (var db = new MainDatabaseContext(session))
            {
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .IncludeProperties("Partitions")
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "UserId" }));
                }

                // The web path and the disk folder both gain the tenant id when the session has a
                // tenant, as in HandleImages.
                var imgPath = "/content/Uploads/UserProfilePictures/";
                var tenantDB = "";
                if (session.Tenant.Id != Guid.Empty)
                {
                    tenantDB = session.TenantId;
                    imgPath += session.TenantId + "/";
                }

                string imgFile = null;
                var physicalpath = Path.Combine(EndpointHost.VirtualPathProvider.RootDirectory.RealPath, "content\\Uploads\\UserProfilePictures\\", tenantDB);
                // An ImageType outside the three known kinds is refused before anything touches
                // the disk.
                switch (request.ImageType)
                {
                    case ProfileImageType.CardHolderImage:
                        imgFile = Path.Combine(physicalpath, user.Id + ".png");
                        imgPath += user.Id + ".png";
                        break;
                    case ProfileImageType.AccessoryImage1:
                        imgFile = Path.Combine(physicalpath, user.Id + "-1.png");
                        imgPath += user.Id + "-1.png";
                        break;
                    case ProfileImageType.AccessoryImage2:
                        imgFile = Path.Combine(physicalpath, user.Id + "-2.png");
                        imgPath += user.Id + "-2.png";
                        break;
                    default:
                        return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Invalid ImageType Specified", new[] { "ImageType" }));
                }

                // The existence check comes before the data check, so a request with no data for
                // an image that already exists reports 'Image Already Exists'.
                if (File.Exists(imgFile) && !request.OverwriteExisting)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Image Already Exists", new[] { "ImageType" }));
                }

                if (string.IsNullOrEmpty(request.ImageData))
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Image Not Supplied"));
                }

                try
                {
                    // Decoding and saving share one try block, so a disk error is also reported as
                    // 'Invalid Image'. The triggers fire only after the file is written.
                    var image = new Bitmap(GetImage(request.ImageData));
                    switch (request.ImageType)
                    {
                        case ProfileImageType.CardHolderImage:
                            HandleImages(session, user.Id, image, null, null);
                            break;
                        case ProfileImageType.AccessoryImage1:
                            HandleImages(session, user.Id, null, image, null);
                            break;
                        case ProfileImageType.AccessoryImage2:
                            HandleImages(session, user.Id, null, null, image);
                            break;
                    }

                    foreach (var ag in user.Partitions)
                    {
                        IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag.Id, user, UserDbTriggers.Updated);
                    }

                    return new AddUserImageResponse { ImageAdded = imgPath };
                }
                catch (Exception exp)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Invalid Image: " + exp.Message));
                }
            }
        }

        /// <summary>
        /// Deletes the chosen profile image file if it exists and returns its web path. The Updated
        /// triggers fire even when no file existed.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Remove image from a user")]
        [ServiceReturnType(typeof(RemoveUserImageResponse))]
        public object Delete(RemoveUserImage request)
        {
            var session = AdminSession;
            var perm = Permissions.Manage_Users.ToString();
            using (var db = new MainDatabaseContext(session))
            {
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .IncludeProperties("Partitions")
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "UserId" }));
                }

                var imgPath = "/content/Uploads/UserProfilePictures/";
                var tenantDB = "";
                if (session.Tenant.Id != Guid.Empty)
                {
                    tenantDB = session.TenantId;
                    imgPath += session.TenantId + "/";
                }

                string imgFile = null;
                var physicalpath = Path.Combine(EndpointHost.VirtualPathProvider.RootDirectory.RealPath, "content\\Uploads\\UserProfilePictures\\", tenantDB);
                switch (request.ImageType)
                {
                    case ProfileImageType.CardHolderImage:
                        imgFile = Path.Combine(physicalpath, user.Id + ".png");
                        imgPath += user.Id + ".png";
                        break;
                    case ProfileImageType.AccessoryImage1:
                        imgFile = Path.Combine(physicalpath, user.Id + "-1.png");
                        imgPath += user.Id + "-1.png";
                        break;
                    case ProfileImageType.AccessoryImage2:
                        imgFile = Path.Combine(physicalpath, user.Id + "-2.png");
                        imgPath += user.Id + "-2.png";
                        break;
                    default:
                        return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("Invalid ImageType Specified", new[] { "ImageType" }));
                }

                if (File.Exists(imgFile))
                {
                    File.Delete(imgFile);
                }


                foreach (var ag in user.Partitions)
                {
                    IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag.Id, user, UserDbTriggers.Updated);
                }

                return new RemoveUserImageResponse { ImageRemoved = imgPath };
            }
        }


        /// <summary>
        /// Soft-deletes one active card of the user, found by site code, card number and user id,
        /// and logs the removal.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Remove credential from a user")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(RemoveCredentialRequest request)
        {
            var session = AdminSession;
            var perm = Permissions.Manage_Users.ToString();
            using (var db = new MainDatabaseContext(session))
            {
                var secureManualPin = (from c in db.Customers
                                       where c.Id == session.CustomerId
                                       select c.SecureManualPin).First();
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .IncludeProperties("Partitions")
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.UserId)
                    .FirstOrDefault();


                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("No User Found", new[] { "UserId" }));
                }


                // The card is queried from Cards with the user id in the filter, so cards of other
                // users are not found.
                var card = db.Cards.Where(a => a.SiteCode == request.SiteCode && a.CardNumber == request.CardNumber && a.UserId == request.UserId && a.DeletedOn == null).FirstOrDefault();
                if (card == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                               new ValidationResult("No Credential Found"));
                }



                card.DoSoftDelete();
                AdminLogFactory.UserActivity(db, ActivityType.RemoveCredential, session, user, null, card);

                db.SaveChanges();

                foreach (var ag in user.Partitions)
                {
                    IOC.R<ILinkingManager>().TriggerDbUser(session, db, ag.Id, user, UserDbTriggers.Updated);
                }

                return new GenericDeleteResponse { Id = card.Id };
            }
        }


        /// <summary>
        /// Lists non-deleted templates that are either global or owned by the current
        /// administrator, sorted by id.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Query for list of user templates")]
        [ServiceReturnType(typeof(GenericPagedResponse<UserTemplate>))]
        public object Get(QueryUserTemplates request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var passRule = db.UserTemplates.FilterSoftDeleted()
                    .Where(e => e.Global || e.AdministratorId == session.AdministratorId);

                return this.DefaultPagedResponse<UserTemplate>(passRule, request,
                    new OrderByDefinition(OrderByDirection.Asc, "Id"));
            }
        }

        /// <summary>
        /// Saves the whole request, serialized to JSON, as a named template owned by the
        /// administrator. Only system admins can make a template global; for anyone else Global is
        /// forced to false.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Add new user template")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddUserTemplate request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Every requested partition must be non-deleted and manageable by the
                // administrator, and an empty list is refused.
                var partitions = db.Partitions.FilterSoftDeleted().FilterPartitionByAccess(session, Permissions.Manage_Users).Where(a => request.Partitions.Contains(a.Id)).ToList();
                // The serialized request includes its Partitions, so the template keeps the
                // partitions it was made for.
                var template = JsonConvert.SerializeObject(request);

                if (request.Partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult("You must select at least one partition"));
                }

                foreach (var partitionId in request.Partitions)
                {
                    var inst = partitions.Where(a => a.Id == partitionId).FirstOrDefault();
                    if (inst == null)
                    {
                        return ReturnValidationError(Request, Response, request,
                                                    new ValidationResult(string.Format("Invalid Partition Specified: {0}", partitionId)));
                    }
                }

                var newTemplate = new UserTemplate
                {
                    Name = request.Name,
                    Template = template,
                    Global = (session.IsSysAdmin) ? request.Global : false,
                    AdministratorId = session.AdministratorId
                };

                db.UserTemplates.Add(newTemplate);
                db.SaveChanges();

                return new GenericAddResponse
                {
                    Id = newTemplate.Id
                };
            }
        }

        /// <summary>
        /// An administrator may delete their own templates, and a system admin may also delete
        /// global ones. The deletion is soft.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Delete existing user template")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteUserTemplate request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var template = db.UserTemplates.FilterSoftDeleted()
                    .Where(e => e.Id == request.Id && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId))
                    .FirstOrDefault();

                if (template == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult(string.Format("Invalid User Template Specified: {0}", request.Id)));
                }

                template.DoSoftDelete();

                // Setting the state to Modified makes SaveChanges write the template as changed
                // even if the tracker saw no property change.
                db.Entry(template).State = EntityState.Modified;
                db.SaveChanges();

                return new GenericDeleteResponse
                {
                    Id = template.Id
                };
            }
        }

        /// <summary>
        /// Uses the same ownership rule as deletion. The template body is replaced by the
        /// serialized update request, and Global is again honoured only for system admins.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Update existing user template")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateUserTemplate request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var template = db.UserTemplates.FilterSoftDeleted()
                    .Where(e => e.Id == request.Id && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId))
                    .FirstOrDefault();

                if (template == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                new ValidationResult(string.Format("Invalid User Template Specified: {0}", request.Id)));
                }

                template.Name = request.Name;
                template.Template = JsonConvert.SerializeObject(request);

                template.Global = (session.IsSysAdmin) ? request.Global : false;

                db.Entry(template).State = EntityState.Modified;
                db.SaveChanges();

                return new GenericUpdateResponse
                {
                    Id = template.Id
                };
            }
        }



        //Enhanced PIN Security
        private int GenerateRandomPinOnlyPinNumber(MainDatabaseContext db)
        {
            // Asks the database for an unused PIN-only PIN, passing 999999999 as @MaxVal.
            // FirstOrDefault yields 0 when no row comes back, which AddCardForUser reports as 'No
            // More Pin Numbers available'. The long result is narrowed to int.
            return (int)db.Database
                .SqlQuery<long>(SQL.qFindUnusedPin, new SqlParameter("@MaxVal", 999999999))
                .FirstOrDefault();


        }

        /// <summary>
        /// Draws 4 bytes from the cryptographic generator, reads them as an unsigned int, and maps
        /// that into 1 to 999999998 by modulo and then +1. For example, a raw value of 999999998
        /// gives 0 + 1 = 1. The result is never 0, and it is not checked for uniqueness.
        /// </summary>
        private int GenerateRandomCardAndPinPinNumber()
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[4];
                rng.GetBytes(bytes);
                return (int)(BitConverter.ToUInt32(bytes, 0) % 999999998u) + 1;
            }
        }

        /// <summary>
        /// Checks the credential numbers, settles the PIN and stages a Card for the user without
        /// saving. Site code 0 with card number 0 means PIN-only, and site code 0 with any other
        /// card number is refused. A non-zero site code with card number 0 is a card-and-PIN
        /// credential. record is null on every failure.
        /// </summary>
        private ValidationResult AddCardForUser(MainDatabaseContext db, IAdminSession session, User user, bool secureManualPin, int siteCode, int cardNumber, int? pinNumber, out Card record)
        {
            record = null;

            if (user == null)
            {
                return new ValidationResult("User Not Found");
            }

            // A negative site code or card number is refused outright.
            if (siteCode < 0)
            {
                return new ValidationResult("Invalid Site Code", new[] { "SiteCode" });
            }

            if (cardNumber < 0)
            {
                return new ValidationResult("Invalid Card Number", new[] { "CardNumber" });
            }

            if (siteCode == 0 && cardNumber != 0)
            {
                return new ValidationResult("A Site Code of 0 Indicates a Pin Only Card. However the Card Number value is set. Please set card number to zero as well if adding a pin only entry", new[] { "SiteCode", "CardNumber" });
            }

            bool pinOnly = siteCode == 0 && cardNumber == 0;

            int num = 0;
            // A supplied PIN must be positive. For PIN-only credentials it must also be free among
            // the customer's active, assigned PIN-only cards, using the stricter
            // EnsurePinOnlySelectionIsSecure check when SecureManualPin is on. Card-and-PIN PINs
            // are not checked for uniqueness.
            if (pinNumber != null)
            {
                num = pinNumber.Value;

                if (num <= 0)
                {
                    return new ValidationResult("Pin Number is not valid", new[] { "PinNumber" });
                }

                var res = ValidationResult.Success;
                if (pinOnly && secureManualPin)
                {
                    res = EnsurePinOnlySelectionIsSecure(db, session, num);

                }
                else if (pinOnly)
                {
                    res = EnsurePinIsUniqueForPinOnlyRecords(db, session, num);
                }

                if (res != ValidationResult.Success)
                {
                    return res;
                }
            }
            else
            {
                // With no PIN supplied, one is generated: from the database for PIN-only, randomly
                // for card-and-PIN. A result of 0 means none was found.
                if (pinOnly)
                {
                    num = GenerateRandomPinOnlyPinNumber(db);
                }
                else
                {
                    num = GenerateRandomCardAndPinPinNumber();
                }

                if (num == 0)
                {
                    return new ValidationResult("No More Pin Numbers available", new[] { "PinNumber" });
                }
            }



            // A PIN-only credential always gets a new Card row, since there is no card number to
            // look up.
            if (siteCode == 0 && cardNumber == 0)
            {
                record = new Card(session.CustomerId, num);
                record.User = user;
                db.Cards.Add(record);
            }
            else
            {
                // A card-and-PIN credential first looks for an active card with the same site code
                // and card number in the database, then in Local. Local holds entities this
                // context already tracks, including cards added earlier in the same request.
                record = db.Cards.Where(a => a.CustomerId == session.CustomerId && a.SiteCode == siteCode && a.CardNumber == cardNumber && a.DeletedOn == null).FirstOrDefault();

                // Check the Local, That way we wont get a Unique Key Exception if they go and add the same card multiple times.
                if (record == null)
                {
                    record = db.Cards.Local.Where(a => a.CustomerId == session.CustomerId && a.SiteCode == siteCode && a.CardNumber == cardNumber && a.DeletedOn == null).FirstOrDefault();
                }



                // For an existing card: a deleted one is replaced by a new row; one held by an
                // active user is an error, with the site code shown as D3 and the card number as
                // D9 (site 12, card 3456 shows as '012-000003456'); one held by a deleted user is
                // retired and replaced; an unassigned one is reused with the new user and PIN.
                if (record != null)
                {
                    if (record.Deleted)
                    {
                        // BUT if there is a deleted one in local and the card has been assigned to a user, 
                        // then lets add it
                        record = new Card(session.CustomerId, siteCode, cardNumber, num);
                        record.User = user;
                        db.Cards.Add(record);
                    }
                    else if (record.User != null && record.User.DeletedOn == null)
                    {
                        // The card is assigned to another user, we cant add it, return an error
                        return new ValidationResult(string.Format("Card number ({0:D3}-{1:D9}) already assigned to {2} {3}", siteCode, cardNumber, record.User.FirstName, record.User.LastName), new[] { "CardNumber", "SiteCode" });
                    }
                    else if (record.User != null && record.User.DeletedOn.HasValue)
                    {
                        // The user is deleted, we can add it
                        record.DeletedOn = DateTime.UtcNow;
                        record = new Card(session.CustomerId, siteCode, cardNumber, num);
                        record.User = user;
                        db.Cards.Add(record);
                    }
                    else
                    {
                        // exists but is not assigned to anyone else, Reuse it
                        record.User = user;
                        record.PinNumber = num;
                    }
                }
                else
                {
                    // Card doesnt exist in the system - this is probably what shall be happening most of the time

                    record = new Card(session.CustomerId, siteCode, cardNumber, num);
                    record.User = user;
                    db.Cards.Add(record);
                }
            }

            // Success means record is set and staged in the context, and the caller still has to
            // save.
            return ValidationResult.Success;
        }



        /// <summary>
        /// Refuses a PIN already used by an active PIN-only card (site code 0) that is assigned to
        /// a user of this customer. Unassigned PIN-only rows do not block it.
        /// </summary>
        private ValidationResult EnsurePinIsUniqueForPinOnlyRecords(MainDatabaseContext db, IAdminSession session, int pinNumber)
        {
            if (db.Cards.Where(a => a.CustomerId == session.CustomerId && a.DeletedOn == null && a.SiteCode == 0 && a.UserId != null && a.PinNumber == pinNumber).Any())
            {
                return new ValidationResult("PIN provided is not available.  This could indicate the PIN is in use or being blocked by Enhanced Pin Security.", new[] { "PinNumber" });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Refuses a PIN-only PIN when the exact PIN, or any PIN in its exclusion set, is held by
        /// an active, assigned PIN-only card of the customer. The set has two parts: every number
        /// within minimumGap (3) above or below, and, for each digit, the variants made by shifting
        /// that one digit by the offsets listed for it in items.
        /// </summary>
        private ValidationResult EnsurePinOnlySelectionIsSecure(MainDatabaseContext db, IAdminSession session, int pinNumber)
        {
            List<int> excludePins = new List<int>();

            const int minimumGap = 3;
            // Each digit's offsets keep the changed digit between 0 and 9, so the string keeps its
            // length. For example, 1 gives 2 and 4, 5 gives 6, 2, 8 and 4, and 0 gives 8.
            Dictionary<int, List<int>> items = new Dictionary<int, List<int>>
            {
                { 1, new List<int>{1, 3} },
                { 2, new List<int>{-1, 1, 3} },
                { 3, new List<int>{-1, 3} },
                { 4, new List<int>{1, -3, 3} },
                { 5, new List<int>{1, -3, 3, -1} },
                { 6, new List<int>{-3, 3, -1} },
                { 7, new List<int>{-3, -1} },
                { 8, new List<int>{-3, -1, 1} },
                { 9, new List<int>{-3, -1} },
                { 0, new List<int>{8} }
            };

            // The PIN is padded to at least three digits, so 25 becomes '025'. For 25 the digit
            // step yields 825 from the 0, then 15, 35 and 55 from the 2, then 26, 22, 28 and 24
            // from the 5.
            var pin = pinNumber.ToString("D3");

            // First exclude PINS that could cause a problem by being to close
            for (int i = minimumGap * -1; i <= minimumGap; i++)
            {
                // For 25 the gap step excludes 22, 23, 24, 26, 27 and 28. The PIN itself is
                // skipped here and checked separately in the query below.
                if (i != 0)
                    excludePins.Add(i + pinNumber);
            }

            // Then exclude the one and done PIN combos
            // The number of Characters in PinNumber
            var numberOfCharacters = pin.Length;

            // Then loop for the number of characters in PinNumber
            for (int i = 0; i < numberOfCharacters; i++)
            {
                // Get a character in PinNumber, starting from the left
                char characterInPin = pin[i];

                // Convert to an Int16
                var currentCharacterInPinAsInt16 = Convert.ToInt16(characterInPin.ToString());

                // get the list of one and done Pins for the current character
                foreach (var pinDigitToChange in items[currentCharacterInPinAsInt16])
                {
                    // Then add the Excludes Pin, keep the left, get the current character, add value from dictionary
                    // and put it back in it's original index.  Then keep the right

                    excludePins.Add(Convert.ToInt32(pin.Remove(i, 1).Insert(i, (currentCharacterInPinAsInt16 + pinDigitToChange).ToString())));

                }
            }

            // Then get all pins assigned that are PinOnly 
            if (db.Cards.Where(a => a.CustomerId == session.CustomerId && a.DeletedOn == null && a.SiteCode == 0 && a.UserId != null && (excludePins.Contains(a.PinNumber) || a.PinNumber == pinNumber)).Any())
            {
                // The query also matches the exact PIN, so this check covers the plain uniqueness
                // rule of EnsurePinIsUniqueForPinOnlyRecords as well.
                return new ValidationResult("PIN provided is not available.  This could indicate the PIN is in use or being blocked by Enhanced Pin Security.", new[] { "PinNumber" });
            }



            return ValidationResult.Success;
        }

    }
}
