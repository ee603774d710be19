/*
 * Handles the authenticated REST operations for output time zones: paged listing, lookup by id,
 * soft deletion, field updates, wholesale replacement of spans, and creation across several
 * partitions. Each call opens its own MainDatabaseContext for the admin session. Every call except
 * listing and adding first loads the zone, filtered by partition access for
 * Manage_Output_TimeZones and by soft deletion. If no zone matches, it returns a validation error.
 * Updates are saved only after Validate approves the entity, and adds are saved once all
 * partitions have been processed. Delete, update and add create an admin log entry; span
 * replacement does not.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;

namespace ProtectorNet.WebServices.OutputTimeZonesService
{
    [Authenticate]
    [ServiceDescription("Output Time Zones Service", "Manage Output timezones")]
    public class OutputTimeZonesService : HCServiceBase
    {
        [ServiceMethodDescription("Query Output time zones")]
        [ServiceReturnType(typeof(GenericPagedResponse<OutputTimeZone>))]
        public object Get(QueryOutputTimeZones request)
        {
            var session = AdminSession;
            // Without an explicit permission, listing needs Manage_Output_TimeZones, like the
            // other actions.
            Permissions permission = request.Permission ?? Permissions.Manage_Output_TimeZones;
            using (var db = new MainDatabaseContext(session))
            {
                // Keeps only zones in partitions where the session holds the chosen permission and
                // that are not soft-deleted. The request's optional filter is then applied.
                var result =
                    db.OutputTimeZones.FilterByPartitionAccess(session, permission)
                        .FilterSoftDeleted()
                        .OptionalFilter(request.Filter);
                // With no other ordering, results are sorted by Name in ascending order.
                return DefaultPagedResponse(result, request, new[]
                {
                    new OrderByDefinition(OrderByDirection.Asc, "Name"), 
                });
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Output_TimeZones)]
        [ServiceMethodDescription("Find a specific Output time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<OutputTimeZone>))]
        public object Get(FindOutputTimeZones request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // TimeSpans is loaded eagerly, so the returned zone includes its spans.
                var zone =
                    db.OutputTimeZones.Include("TimeSpans")
                        .Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Output_TimeZones)
                        .FilterSoftDeleted()
                        .FirstOrDefault();

                if (zone == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Output Time Zone Found"));
                }
                return new GenericFindResponse<OutputTimeZone>(zone);
            }
        }

        //deletion
        [RequiresAccessToAnyPartition(Permissions.Manage_Output_TimeZones)]
        [ServiceMethodDescription("Delete a specific Output time zone")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteOutputTimeZones request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var outputTimeZone =
                    db.OutputTimeZones.Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Output_TimeZones)
                        .FilterSoftDeleted()
                        .FirstOrDefault();

                if (outputTimeZone == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Output Time Zone Found"));
                }
                // A zone cannot be deleted while any relay configuration item for the session's
                // customer still points to it. Items whose parent panel is deleted are not
                // counted.
                if (db.IORelayConfigurationItems.BindCustomer(session.CustomerId).Any(a => a.TimeZoneId == outputTimeZone.Id && a.ParentPanel.DeletedOn == null))
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("Cannot delete a Output Time Zone that is in use", new[] { "Id" }));
                }
                // The zone is flagged and the log entry is created before the single SaveChanges
                // call.
                outputTimeZone.DoSoftDelete();
                AdminLogFactory.OutputTimeZoneActivity(db, ActivityType.Delete, session, outputTimeZone, null);
                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        //update
        [RequiresAccessToAnyPartition(Permissions.Manage_Output_TimeZones)]
        [ServiceMethodDescription("Update a specific Output time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateOutputTimeZones request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var outputTimeZone =
                    db.OutputTimeZones.Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Output_TimeZones)
                        .FilterSoftDeleted()
                        .FirstOrDefault();

                if (outputTimeZone == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Output Time Zone Found"));
                }

                // Applies the submitted property values to the loaded zone. Any new Name is run
                // through ValidateUniqueName.
                outputTimeZone.Bind(request.Properties, db, ModelBinderCustomCheck<OutputTimeZone>.Create(a => a.Name, ValidateUniqueName));
                // FindChanges is called before SaveChanges, while the context still holds the
                // pending modifications.
                AdminLogFactory.OutputTimeZoneActivity(db,ActivityType.Modify, session, outputTimeZone, FindChanges<OutputTimeZone, int>(db, outputTimeZone.Id, a => a.Entity.Id));
                // When Validate returns false, nothing is saved and the method ends at the return
                // null below.
                if (Validate(outputTimeZone))
                {
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse
                    {
                        Changes = changes,
                        Id = request.Id
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Comparison is case-insensitive and limited to live zones in the record's own partition.
        /// The record is excluded, so "Night" conflicts with another zone named "night". A value
        /// that is null or not a string passes.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, OutputTimeZone record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The record itself is excluded, so submitting its current name does not count as
                // in use.
                if (db.OutputTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }
            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Output_TimeZones)]
        [ServiceMethodDescription("Update timespans within a Output time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateTimeSpans request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // TimeSpans is loaded eagerly so the existing spans can be removed below.
                var outputTimeZone =
                    db.OutputTimeZones.Include("TimeSpans").Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Output_TimeZones)
                        .FilterSoftDeleted()
                        .FirstOrDefault();

                if (outputTimeZone == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Output Time Zone Found"));
                }

                //remove timespans that are no longer needed
                foreach (ProtectorNet.Db.OutputTimeSpan timeSpan in outputTimeZone.TimeSpans.ToList())
                {
                    // Removing each span from the DbSet deletes its row. Looping over a ToList
                    // copy keeps the removal from changing the collection while it is being
                    // iterated.
                    db.OutputTimeSpans.Remove(timeSpan);
                }
                // Empties the navigation list, so it holds only the spans added next.
                outputTimeZone.TimeSpans.Clear();

                //add timespans to the time zone
                foreach (var outputTimeSpan in request.TimeSpans)
                {
                    // Each request span becomes a new stored span entity; none of the old rows are
                    // reused.
                    outputTimeZone.TimeSpans.Add(new ProtectorNet.Db.OutputTimeSpan(outputTimeSpan.DayOfWeek, outputTimeSpan.StartTime, outputTimeSpan.StopTime, outputTimeSpan.Mode));
                }


                // If validation fails, the removals and additions are never saved, and they are
                // discarded when the context is disposed.
                if (Validate(outputTimeZone))
                {
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse
                    {
                        Changes = changes,
                        Id = request.Id
                    };
                }
            }
            return null;
        }

        //add
        [RequiresAccessToAnyPartition(Permissions.Manage_Output_TimeZones)]
        [ServiceMethodDescription("Add a Output time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddOutputTimeZone request)
        {
            const Permissions permission = Permissions.Manage_Output_TimeZones;
            string permName = permission.ToString();
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // When the partition selection is rejected, nothing is added and the method
                // returns null.
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_Output_TimeZones))
                {
                    foreach (var partId in request.PartitionIds)
                    {
                        // Name uniqueness is case-insensitive within each partition. Returning on
                        // a conflict skips SaveChanges, so zones already prepared for earlier
                        // partitions are not saved either.
                        if (db.OutputTimeZones.Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).Any())
                        {
                            return ReturnValidationError(Request, Response, request,
                                new ValidationResult("A Output Time Zone with this name already exists. Name must be unique", new[] { "Name" }));
                        }
                        // Every partition gets its own zone with its own copies of the span
                        // entities.
                        var outputTimeZone = new OutputTimeZone(request.Name, request.Description);
                        outputTimeZone.PartitionId = partId;
                        foreach (var outputTimeSpan in request.TimeSpans)
                        {
                            outputTimeZone.TimeSpans.Add(new ProtectorNet.Db.OutputTimeSpan(outputTimeSpan.DayOfWeek, outputTimeSpan.StartTime, outputTimeSpan.StopTime, outputTimeSpan.Mode));
                        }
                        db.OutputTimeZones.Add(outputTimeZone);
                        AdminLogFactory.OutputTimeZoneActivity(db, ActivityType.Add, session, outputTimeZone, null);

                    }
                    // A single SaveChanges stores the zones, spans and log entries for all
                    // partitions together.
                    db.SaveChanges();
                    return new GenericAddResponse();
                }
                return null;
            }
        }
    }
}
