/*
 * Exposes query, find, delete, update and add endpoints for HolidayOutputGroupTimeZone records,
 * plus one that replaces a zone's spans. Find, delete and both updates open a MainDatabaseContext
 * for the admin session and reach the record through FilterByPartitionAccess and
 * FilterSoftDeleted. A missing id, a record in a partition the admin cannot manage and a
 * soft-deleted record therefore all produce the same not-found error. Each write method saves with
 * a single SaveChanges at its end, and an early return skips it, so nothing from that call is
 * stored. Add and the two updates return null when their gating check fails.
 */
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
  #region OutputHolidayTimeZoneService

  // ReSharper disable once InconsistentNaming
  [AuthenticateAttribute]
  [ServiceDescription("Output Holiday Timezone Service", "Manage output holiday time zones")]
  public class OutputHolidayTimeZonesService : HCServiceBase
  {
        [ServiceMethodDescription("Query output holiday time zones")]
        [ServiceReturnType(typeof(GenericPagedResponse<HolidayOutputGroupTimeZone>))]
        public object Get(QueryOutputHolidayTimeZones request)
        {
            IAdminSession thisSession = AdminSession;
            // A Permission from the ByPrivilege route replaces the manage permission passed to
            // FilterByPartitionAccess; when the request carries none, the manage permission is
            // used.
            Permissions permission = request.Permission ?? Permissions.Manage_Output_Holiday_TimeZones;
            using (MainDatabaseContext db = new MainDatabaseContext(thisSession))
            {
                IQueryable<HolidayOutputGroupTimeZone> qry = db.HolidayOutputGroupTimeZones
              .FilterByPartitionAccess(thisSession, permission)
              .FilterSoftDeleted()
              .OptionalFilter(request.Filter);
                // Name ascending is handed to DefaultPagedResponse as the ordering, after
                // OptionalFilter has applied any request filter.
                return DefaultPagedResponse(qry, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Output_Holiday_TimeZones)]
        [ServiceMethodDescription("Find a specific output holiday time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<HolidayOutputGroupTimeZone>))]
        public object Get(FindOutputHolidayTimeZones request)
        {
            IAdminSession thisSession = AdminSession;
            using (MainDatabaseContext db = new MainDatabaseContext(thisSession))
            {
                // TimeSpans is eagerly included so the returned zone carries its spans; without
                // Include they would not be available once the context is disposed at the end of
                // the using block.
                var result = db.HolidayOutputGroupTimeZones.Include("TimeSpans")
                        .Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(thisSession, Permissions.Manage_Output_Holiday_TimeZones)
                        .FilterSoftDeleted().FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Output Holiday Time Zone Found", new[] { "Id" }));
                }
                return new GenericFindResponse<HolidayOutputGroupTimeZone>(result);
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Output_Holiday_TimeZones)]
        [ServiceMethodDescription("Delete a specific output holiday time zone")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteOutputHolidayTimeZones request)
        {
            IAdminSession thisSession = AdminSession;
            using (MainDatabaseContext db = new MainDatabaseContext(thisSession))
            {
                var result = db.HolidayOutputGroupTimeZones
          .Where(a => a.Id == request.Id)
          .FilterByPartitionAccess(thisSession, Permissions.Manage_Output_Holiday_TimeZones)
          .FilterSoftDeleted()
          .FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Output Holiday Time Zone Found", new[] { "Id" }));
                }
                // A zone is in use when any HolidayIOGroup of a holiday with no DeletedOn value
                // points at it through OutputTimeZoneId; groups under deleted holidays do not
                // block the delete.
                if ((from holiday in db.Holidays
                     from h1 in holiday.HolidayIOGroups
                     where holiday.DeletedOn == null
                     where h1.OutputTimeZoneId == result.Id
                     select h1).Any())
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Cannot delete a Output Holiday Time Zone that is in use", new[] { "Id" }));
                }
                // Marking, logging and saving follow the in-use check, and the log call is given
                // the same context before the single SaveChanges.
                result.DoSoftDelete();
                AdminLogFactory.HolidayOutputTimeZoneActivity(db, ActivityType.Delete, thisSession, result);
                db.SaveChanges();
                return new GenericDeleteResponse();

            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Output_Holiday_TimeZones)]
        [ServiceMethodDescription("Update a output holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateOutputHolidayTimeZones request)
        {
            IAdminSession thisSession = AdminSession;
            using (MainDatabaseContext db = new MainDatabaseContext(thisSession))
            {
                HolidayOutputGroupTimeZone hotz = db.HolidayOutputGroupTimeZones
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(thisSession, Permissions.Manage_Output_Holiday_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (hotz == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Output Holiday Time Zone Found", new[] { "Id" }));
                }
                // Bind applies the request's Properties to the loaded record, and for Name it runs
                // ValidateUniqueName as a custom check.
                hotz.Bind(request.Properties, db, ModelBinderCustomCheck<HolidayOutputGroupTimeZone>.Create(a => a.Name,
                    ValidateUniqueName));
                // FindChanges is called after Bind, so it reports the values just bound for this
                // record's id; the activity is logged before Validate decides whether anything is
                // saved.
                AdminLogFactory.HolidayOutputTimeZoneActivity(db, ActivityType.Modify, thisSession, hotz,
                    FindChanges<HolidayOutputGroupTimeZone, int>(db, hotz.Id, a => a.Entity.Id));
                // When Validate returns false, no SaveChanges runs and control falls through to
                // return null below.
                if (Validate(hotz))
                {
                    int count = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = count, Id = request.Id };
                }
            }
            return null;
        }

        /// <summary>
        /// Only a string value is checked; any other value, null included, returns Success. The
        /// match is case-insensitive within the record's partition among records with no DeletedOn:
        /// if another live zone there is named Lobby, binding LOBBY fails.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayOutputGroupTimeZone record, System.Reflection.PropertyInfo property, object value)
        {
            string newName = value as string;
            // ReSharper disable once InvertIf
            if (newName != null)
            {
                newName = newName.ToLower();
                // The record being renamed is excluded, so binding its own current name, in any
                // case, is not counted as in use.
                if (db.HolidayOutputGroupTimeZones
                  .Where(a => a.PartitionId == record.PartitionId)
                  .Where(a => a.Id != record.Id)
                  .Where(a => a.DeletedOn == null)
                  .Where(a => a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }
            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Output_Holiday_TimeZones)]
        [ServiceMethodDescription("Update time spans within a output holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateTimeSpans request)
        {
            IAdminSession thisSession = AdminSession;
            using (MainDatabaseContext db = new MainDatabaseContext(thisSession))
            {
                // Spans are included so the existing ones are loaded and can be removed below.
                HolidayOutputGroupTimeZone zone = db.HolidayOutputGroupTimeZones
                    .Include("TimeSpans")
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(thisSession, Permissions.Manage_Output_Holiday_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (zone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Output Holiday Time Zone Found", new[] { "Id" }));
                }


                // Need to deal with deletions a little different using Entity
                foreach (var span in zone.TimeSpans.ToList())
                {
                    // ToList copies the spans first, because removing each one from the set can
                    // also drop it from zone.TimeSpans, which would change the collection under
                    // the loop.
                    db.HolidayOutputGroupTimeSpans.Remove(span);
                }
                zone.TimeSpans.Clear();
                // New span entities are built in request order, so the stored zone ends up with
                // exactly the request's spans and none of the old ones.
                foreach (OutputTimeSpan newSpan in request.TimeSpans)
                {
                    zone.TimeSpans.Add(new HolidayOutputGroupTimeSpan(newSpan.StartTime, newSpan.StopTime,
                      newSpan.Mode));
                }


                // As in the other update, a false Validate leaves the removals and additions
                // unsaved and returns null.
                if (Validate(zone))
                {
                    int count = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = count, Id = request.Id };
                }
            }
            return null;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Output_Holiday_TimeZones)]
        [ServiceMethodDescription("Add a output holiday time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddOutputHolidayTimeZone request)
        {
            Permissions permission = Permissions.Manage_Output_Holiday_TimeZones;
            permission.ToString();

            IAdminSession thisSession = AdminSession;
            using (MainDatabaseContext db = new MainDatabaseContext(thisSession))
            {
                // ValidatePartitionSelection gates the whole add; when it returns false, nothing
                // is added and null is returned.
                if (ValidatePartitionSelection(db, request, thisSession, request.PartitionIds, Permissions.Manage_Output_Holiday_TimeZones))
                {
                    foreach (int partId in request.PartitionIds)
                    {
                        // Names are compared lowercased against live records already in the
                        // database for this partition; the first clash returns an error before
                        // SaveChanges, so records queued for earlier partitions are not stored
                        // either.
                        if (db.HolidayOutputGroupTimeZones
                      .Where(a => a.PartitionId == partId)
                  .Where(a => a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower())
                  .Any())
                        {
                            return ReturnValidationError(Request, Response, request,
                      new ValidationResult(
                        "A Output Holiday TimeZone with this name already exists. Name must be unique",
                        new[] { "Name" }));
                        }

                        // Each partition gets its own record and its own new span entities copied
                        // from the request.
                        var record = new HolidayOutputGroupTimeZone(request.Name, request.Description)
                        {
                            PartitionId = partId
                        };

                        foreach (OutputTimeSpan timespan in request.TimeSpans)
                        {
                            record.TimeSpans.Add(new HolidayOutputGroupTimeSpan(timespan.StartTime,
                                timespan.StopTime, timespan.Mode));
                        }
                        db.HolidayOutputGroupTimeZones.Add(record);
                        AdminLogFactory.HolidayOutputTimeZoneActivity(db, ActivityType.Add, thisSession, record);
                    }
                    // One SaveChanges runs after all partitions are processed, and
                    // GenericAddResponse is built with no properties set.
                    db.SaveChanges();
                    return new GenericAddResponse();
                }

            }
            return null;
        }


  }

  #endregion
}
