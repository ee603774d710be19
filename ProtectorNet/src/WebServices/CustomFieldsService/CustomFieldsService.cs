/*
 * Exposes REST endpoints that define a customer's custom user fields, manage their dropdown
 * options and display order, and read one user's values for them. Every handler takes the admin
 * session, opens a MainDatabaseContext on it and limits its lookups to the session's CustomerId.
 * Field definitions are soft-deleted and skipped through FilterSoftDeleted, while options are
 * deleted outright. Writes log an admin activity on the same context before SaveChanges. SortOrder
 * runs from 1 upward: new fields go to the end, and the sort endpoint shifts the fields lying
 * between a field's old and new positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ProtectorNet.Db;
using ProtectorNet.Data;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace ProtectorNet.WebServices.CustomFieldsService
{
    /// <summary>
    /// Every endpoint needs an authenticated session, and each write handler also carries
    /// RequiresSysAdmin.
    /// </summary>
    [Authenticate]
    [ServiceDescription("Custom Fields Service", "Manage creating/modifying custom fields and assigning values associted to users")]
    public class CustomFieldsService : HCServiceBase
    {
        #region Service Definitions

        /// <summary>
        /// Paged list of field definitions, tied by its base constructor to the Manage_Users
        /// permission.
        /// </summary>
        [Route("/api/CustomFields", "GET")]
        public class QueryCustomFields : PermissionBasedGenericPagedRequest<UserDescriptionField>
        {
            public QueryCustomFields() : base(Permissions.Manage_Users) {}
        }

        [Route("/api/CustomFields/{Id}", "GET")]
        public class FindCustomField : GenericFindRequest
        {
        }

        /// <summary>
        /// On the second route there is no UserId, so the handler returns the definitions with
        /// every Value null.
        /// </summary>
        [Route("/api/Users/{UserId}/CustomFields/", "GET")]
        [Route("/api/Users/CustomFields/", "GET")]
        public class QueryCustomFieldsForUser
        {
            [Description("Users Id")]
            public int? UserId { get; set; }

            [Description("Custom Filter")]
            public string Filter { get; set; }
        }

        /// <summary>
        /// Echoes the requested UserId and holds one entry per field definition, in SortOrder
        /// order.
        /// </summary>
        public class QueryCustomFieldsForUserResponse
        {
            [Description("Users Id")]
            public int? UserId { get; set; }

            [Description("Custom Field Results")]
            public List<UserCustomField> Results { get; set; }

            public ServiceStack.ServiceInterface.ServiceModel.ResponseStatus ResponseStatus { get; set; }
        }

        /// <summary>
        /// A field definition merged with one user's stored value; Value is null when that user has
        /// no value or no user was given.
        /// </summary>
        public class UserCustomField
        {
            [Description("Unique name of the custom field")]
            public string Name { get; set; }

            [Description("Value of the custom field")]
            public string Value { get; set; }

            [Description("Whether field is required to be filled in")]
            public bool Mandatory { get; set; }

            [Description("Type of field to be shown to user")]
            public UserDescriptionType Type { get; set; }

            [Description("Regex string to validate input")]
            public string FormatString { get; set; }

            [Description("List of options to be selected from dropdown")]
            public List<UserDescriptionFieldOption> FieldOptions { get; set; }

            [Description("LDAP field that will be monitored to populate custom field")]
            public string MappedToLDAPField { get; set; }

            public bool AppearsInMonitoring { get; set; }
        }

        [Route("/api/CustomFields", "DELETE")]
        [Route("/api/CustomFields/{Id}", "DELETE")]
        public class DeleteCustomFields : GenericDeleteRequest
        { }

        [Route("/api/CustomFields/{Id}", "PUT")]
        public class UpdateCustomFields : GenericUpdateRequest
        { }

        /// <summary>
        /// Body for creating a field. Name is required, is at most 60 characters and may not
        /// contain any of the listed punctuation; the handler also rejects a name that matches an
        /// existing field case-insensitively.
        /// </summary>
        [Route("/api/CustomFields", "POST")]
        public class AddCustomField
        {
            [Required]
            [StringLength(60)]
            [ProtectorNet.Db.Validators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
            [ProtectorNet.Common.Data.FieldDescription("UserDescriptionField_Name_Description")]
            [ProtectorNet.Common.Data.PlaceHolder("UserDescriptionField_Name_PlaceHolder")]
            [Display(Name = "UserDescriptionField_Name_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
            [Description("Unique name of custom field")]
            public string Name { get; set; }
            [Display(Name = "UserDescriptionField_Mandatory_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
            [ProtectorNet.Common.Data.FieldDescription("UserDescriptionField_Mandatory_Description")]
            public bool Mandatory { get; set; }
            [Display(Name = "UserDescriptionField_AppearsInMonitoring_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
            [ProtectorNet.Common.Data.FieldDescription("UserDescriptionField_AppearsInMonitoring_Label")]
            public bool AppearsInMonitoring { get; set; }
            [Required]
            [Display(Name = "UserDescriptionField_Type_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
            [ProtectorNet.Common.Data.FieldDescription("UserDescriptionField_Type_Description")]
            public UserDescriptionType Type { get; set; }
            [Display(Name = "UserDescriptionField_FormatString_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
            [ProtectorNet.Common.Data.FieldDescription("UserDescriptionField_FormatString_Description")]
            [ProtectorNet.Common.Data.PlaceHolder("UserDescription_FormatString_PlaceHolder")]
            public string FormatString { get; set; }

            /// <summary>
            /// Option names for a Dropdown field, each at most 256 characters, the same limit
            /// AddCustomFieldOption puts on Name; for any other Type the handler ignores this list.
            /// </summary>
            public List<string> Options { get; set; }
        }

        /// <summary>
        /// Id comes from the route and names the field the new option joins.
        /// </summary>
        [Route("/api/CustomFields/{Id}/Option", "POST")]
        public class AddCustomFieldOption
        {
            [Required]
            public int Id { get; set; }
            [Required]
            [StringLength(256)]
            public string Name { get; set; }
        }

        [Route("/api/CustomFields/{CustomFieldId}/Option", "DELETE")]
        public class DeleteCustomFieldOption : GenericDeleteRequest
        {
            public int CustomFieldId { get; set; }
        }

        /// <summary>
        /// Id is the field to move, and Index is the SortOrder it should end up at.
        /// </summary>
        [Route("/api/CustomFields/Sort", "POST")]
        public class SortCustomField
        {
            [Required]
            public int Id { get; set; }
            [Required]
            public int Index { get; set; }
        }

        #endregion

        #region Queries

        [ServiceMethodDescription("Query custom field definitions (no values will be returned)")]
        [ServiceReturnType(typeof(GenericPagedResponse<UserDescriptionField>), new Type[] { })]
        public object Get(QueryCustomFields request)
        {
            var admin = this.AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // FieldOptions is eager-loaded so each definition is returned with its dropdown
                // options; the query is then narrowed by customer, by soft-deletion and by
                // request.Filter.
                var fieldQuery = db.UserDescriptionFields.Include("FieldOptions")
                                .Where(a => a.CustomerId == admin.CustomerId)
                                .FilterSoftDeleted()
                                .OptionalFilter(request.Filter);
                // Paging and the response shape come from DefaultPagedResponse; SortOrder
                // ascending is passed as the default ordering, so fields arrive in display order.
                return DefaultPagedResponse(fieldQuery, request, new OrderByDefinition(OrderByDirection.Asc, "SortOrder"));
            }
        }

        [ServiceMethodDescription("Query specific custom field definition")]
        [ServiceReturnType(typeof(GenericFindRequest), new Type[] { })]
        public object Get(FindCustomField request)
        {
            var admin = this.AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // Matching on both CustomerId and Id means a field of another customer, or a
                // soft-deleted one, reads the same as a missing Id.
                var field = db.UserDescriptionFields.Include("FieldOptions")
                                .Where(e => e.CustomerId == admin.CustomerId && e.Id == request.Id)
                                .FilterSoftDeleted().FirstOrDefault();
                if (field == null)
                {
                    // The error names the Id member so the client can tie the failure to that
                    // input.
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Custom Field Found", new[] { "Id" }));
                }
                return new GenericFindResponse<UserDescriptionField>(field);
            }
        }

        [ServiceMethodDescription("Query custom field values for a specific user")]
        [ServiceReturnType(typeof(QueryCustomFieldsForUserResponse), new Type[] { })]
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        public object Get(QueryCustomFieldsForUser request)
        {
            var admin = this.AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // One projected query: this customer's live fields, filtered and ordered by
                // SortOrder, each shaped into a UserCustomField. The Value ternary is part of the
                // query. With no UserId it yields null. Otherwise it takes the first stored value
                // for that user, or null if there is none. For example, UserId 7 with no stored
                // row for a field returns that field with Value null, not an error.
                var fieldQuery = db.UserDescriptionFields.Include("FieldOptions")
                                    .Where(a => a.CustomerId == admin.CustomerId)
                                    .FilterSoftDeleted()
                                    .OptionalFilter(request.Filter)
                                    .OrderBy("SortOrder")
                                    .Select(a => new UserCustomField
                                    {
                                        Name = a.Name,
                                        Value = request.UserId == null ? null : a.FieldValues.Where(c => c.UserId == request.UserId).Select(c => c.Value).FirstOrDefault(),
                                        Mandatory = a.Mandatory,
                                        FieldOptions = a.FieldOptions.ToList(),
                                        FormatString = a.FormatString,
                                        Type = a.Type,
                                        MappedToLDAPField = a.MappedToLDAPField,
                                        AppearsInMonitoring = a.AppearsInMonitoring
                                    });
                // ToList runs inside the using block, so the query executes before the context is
                // disposed; the whole set is returned, not paged.
                return new QueryCustomFieldsForUserResponse
                {
                    UserId = request.UserId,
                    Results = fieldQuery.ToList()
                };
            }
        }

        #endregion

        [RequiresSysAdmin]
        [ServiceMethodDescription("Delete a Custom Field")]
        [ServiceReturnType(typeof(GenericDeleteResponse), new Type[] { })]
        public object Delete(DeleteCustomFields request)
        {
            var admin = this.AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // The lookup is by Id within the session's customer and skips fields that are
                // already soft-deleted, so a second delete of the same field gets the not-found
                // error.
                var field = db.UserDescriptionFields
                        .Where(a => a.Id == request.Id)
                        .Where(a => a.CustomerId == admin.CustomerId)
                        .FilterSoftDeleted().FirstOrDefault();
                if (field == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Custom Field Found"));
                }
                // The row is only flagged, not removed. Every lookup here then skips it, and its
                // name becomes free again because the duplicate check in AddCustomField also
                // filters deleted rows.
                field.DoSoftDelete();
                // The activity is logged before SaveChanges, with the field already flagged.
                AdminLogFactory.UserDescriptionFieldActivity(db, ActivityType.Delete, admin, field);
                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Update a custom field definition (not value)")]
        [ServiceReturnType(typeof(GenericUpdateResponse), new Type[] { })]
        public object Put(UpdateCustomFields request)
        {
            var admin = this.AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                var field = db.UserDescriptionFields
                        .Where(a => a.Id == request.Id)
                        .Where(a => a.CustomerId == admin.CustomerId)
                        .FilterSoftDeleted().FirstOrDefault();
                if (field == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Custom Field Found"));
                }

                // Copies request.Properties onto the tracked entity in place; nothing is written
                // until SaveChanges.
                ProtectorNet.Db.ModelBinder.ModelBinder.Bind(field, request.Properties);
                // Runs after Bind, so the entry records the field with its bound values together
                // with the changes FindChanges reports for its Id.
                AdminLogFactory.UserDescriptionFieldActivity(db, ActivityType.Modify, admin, field, FindChanges<UserDescriptionField, int>(db, field.Id, a => a.Entity.Id));

                // When validation fails the method returns null before SaveChanges, so the bound
                // edits are dropped when the context is disposed.
                if (!Validate(field))
                {
                    return null;
                }

                // Changes is the number of entries that SaveChanges wrote.
                int changes = db.SaveChanges();
                return new GenericUpdateResponse { Changes = changes, Id = request.Id };
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Add a custom field definition (not value)")]
        [ServiceReturnType(typeof(GenericAddResponse), new Type[] { })]
        public object Post(AddCustomField request)
        {
            var admin = this.AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // Names are compared lower-cased, so 'Dept' and 'dept' clash. Soft-deleted fields
                // are ignored, so a deleted field's name can be reused.
                var nameCheck = db.UserDescriptionFields.Where(a => a.CustomerId == admin.CustomerId && a.Name.ToLower() == request.Name.ToLower()).FilterSoftDeleted().FirstOrDefault();
                if (nameCheck != null)
                {
                    return ReturnValidationError(Request, Response, request,
                       new ValidationResult("Custom Field with Same Name Exists", new[] { "Name" }));
                }

                // Finds this customer's live field with the highest SortOrder, or null when there
                // are none.
                var highestIndex = db.UserDescriptionFields.BindCustomer(admin.CustomerId).FilterSoftDeleted().OrderByDescending("SortOrder").FirstOrDefault();
                var field = new UserDescriptionField(admin.CustomerId, request.Name);
                field.Mandatory = request.Mandatory;
                field.AppearsInMonitoring = request.AppearsInMonitoring;
                field.Type = request.Type;
                field.FormatString = request.FormatString;
                // New fields go last: a highest SortOrder of 5 gives 6, and the first field of a
                // customer gets 1.
                field.SortOrder = highestIndex == null ? 1 : highestIndex.SortOrder + 1;

                // Only Dropdown fields take options, and a Dropdown must have at least one; for
                // other types request.Options is never read.
                if (field.Type == UserDescriptionType.Dropdown)
                {
                    if (request.Options == null || request.Options.Count == 0)
                    {
                        return ReturnValidationError(Request, Response, request,
                           new ValidationResult("Dropdown must have at least one option.", new[] { "Options" }));
                    }
                    foreach (var option in request.Options)
                    {
                        // One over-long option ends the whole request. The field has not been
                        // added to the context yet, so nothing from this call is saved.
                        if (option.Length > 256)
                        {
                            return ReturnValidationError(Request, Response, request,
                               new ValidationResult("Option may not be longer than 256 characters", new[] { "Options" }));
                        }
                        field.FieldOptions.Add(new UserDescriptionFieldOption { Name = option });
                    }
                }

                // The field and its options are added together, so one SaveChanges call inserts
                // both.
                db.UserDescriptionFields.Add(field);
                AdminLogFactory.UserDescriptionFieldActivity(db, ActivityType.Add, admin, field);
                db.SaveChanges();

                // field.Id is only filled in by SaveChanges, which is why the response is built
                // after it.
                return new GenericAddResponse { Id = field.Id };
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Add a option to a custom field")]
        [ServiceReturnType(typeof(GenericAddResponse), new Type[] { })]
        public object Post(AddCustomFieldOption request)
        {
            var admin = this.AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // The field must exist for this customer and not be soft-deleted before an option
                // can be attached.
                var field = db.UserDescriptionFields
                        .Where(a => a.Id == request.Id)
                        .Where(a => a.CustomerId == admin.CustomerId)
                        .FilterSoftDeleted().FirstOrDefault();
                if (field == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Custom Field Found", new[] { "Id" }));
                }
                // Lower-cased outside the query so that a null Name doesn't call ToLower on null.
                var lowerName = request.Name == null ? null : request.Name.ToLower();
                // The duplicate check ignores case and only covers options of this field; other
                // fields may use the same option name.
                var nameCheck = db.UserDescriptionFieldOptions.Where(a => a.DescriptionFieldId == request.Id && a.Name.ToLower() == lowerName).FirstOrDefault();
                if (nameCheck != null)
                {
                    return ReturnValidationError(Request, Response, request,
                       new ValidationResult("Duplicate option name provided for custom field", new[] { "Name" }));
                }
                // The option is linked to its field through DescriptionFieldId alone, without
                // loading the field's FieldOptions.
                var option = new UserDescriptionFieldOption { DescriptionFieldId = request.Id, Name = request.Name };
                db.UserDescriptionFieldOptions.Add(option);
                AdminLogFactory.UserDescriptionOptionActivity(db, ActivityType.AddFieldOption, this.AdminSession, option);
                db.SaveChanges();

                // option.Id is filled in by SaveChanges.
                return new GenericAddResponse { Id = option.Id };
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Remove a option from a custom field")]
        [ServiceReturnType(typeof(GenericDeleteResponse), new Type[] { })]
        public object Delete(DeleteCustomFieldOption request)
        {
            using (var db = new MainDatabaseContext(this.AdminSession))
            {
                var customerId = this.AdminSession.CustomerId;
                // Ownership is checked by the subquery: the option must belong to a field whose
                // CustomerId is the session's, or it reads as not found.
                var option = db.UserDescriptionFieldOptions.FirstOrDefault(e => e.Id == request.Id
                        && db.UserDescriptionFields.Any(f => f.Id == e.DescriptionFieldId && f.CustomerId == customerId));
                if (option == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Custom Field Option Found"));
                }

                // Options are removed outright, unlike fields, which are only flagged.
                db.Entry(option).State = System.Data.Entity.EntityState.Deleted;
                AdminLogFactory.UserDescriptionOptionActivity(db, ProtectorNet.Data.ActivityType.Delete, this.AdminSession, option);

                db.SaveChanges();
                // option.Id can still be read after deletion because the entity object stays in
                // memory.
                return new GenericDeleteResponse { Id = option.Id };
            }
        }

        #region Service Methods

        [RequiresSysAdmin]
        public object Post(SortCustomField request)
        {
            using (var db = new MainDatabaseContext(this.AdminSession))
            {
                // Only this customer's live fields can be moved; any other Id gets the not-found
                // error.
                var field = db.UserDescriptionFields.BindCustomer(AdminSession.CustomerId).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.Id);
                if (field == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Custom Field Found"));
                }
                var log = log4net.LogManager.GetLogger(typeof(CustomFieldsService));
                int oldSort = field.SortOrder;
                field.SortOrder = request.Index;
                db.Entry(field).State = System.Data.Entity.EntityState.Modified;
                // Moving a field up, to a smaller SortOrder, pushes the fields in between down by
                // one (+1); moving it down pulls them up by one (-1).
                bool incrementOthers = oldSort > request.Index;
                var minSort = Math.Min(oldSort, request.Index);
                var maxSort = Math.Max(oldSort, request.Index);
                // Nothing is saved yet, so the range is chosen by stored SortOrder values, and the
                // moved field comes back as the same tracked instance, which the reference check
                // skips. Example over orders 1 to 5, moving 4 to 2: the field at 2 takes the first
                // branch and becomes 3, and the field at 3 takes the last branch and becomes 4.
                // Moving 2 to 4 instead: 3 becomes 2 through the middle branch and 4 becomes 3
                // through the first.
                foreach (var f in db.UserDescriptionFields.BindCustomer(AdminSession.CustomerId).FilterSoftDeleted().OrderBy(e => e.SortOrder).Where(e => e.SortOrder >= minSort && e.SortOrder <= maxSort).ToList())
                {
                    if (f != field)
                    {
                        if (request.Index == f.SortOrder)
                        {
                            // The field that sat at the target slot steps one place toward
                            // oldSort, into the gap the moved field left.
                            f.SortOrder += incrementOthers ? 1 : -1;
                        }
                        else if (request.Index >= f.SortOrder)
                        {
                            f.SortOrder -= 1;
                        } else 
                        {
                            f.SortOrder += 1;
                        }

                        // Each shifted field is flagged Modified so that SaveChanges writes it.
                        db.Entry(f).State = System.Data.Entity.EntityState.Modified;
                    }
                }

                // The move and all the shifts are committed by a single SaveChanges call.
                db.SaveChanges();
                return new GenericUpdateResponse { Id = field.Id };
            }
        }

        #endregion

    }

}
