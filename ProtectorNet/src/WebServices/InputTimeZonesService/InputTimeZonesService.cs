/*
 * Serves authenticated requests to list, fetch, add, update, replace the spans of and soft-delete
 * input time zones. Every method opens its own MainDatabaseContext for the admin session and reads
 * only zones that are in partitions the session may reach for the Manage_Input_TimeZones
 * permission and that are not soft-deleted. A zone that is missing, out of reach or deleted
 * produces the same "No Input Time Zone Found" validation error. Changes are written with a single
 * SaveChanges call at the end of each method. Names must be unique, ignoring case, among undeleted
 * zones in the same partition, and this is checked on both add and update.
 */
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
	[Authenticate]
	[ServiceDescription("Input Time Zones Service", "Manage Input timezones")]
	public class InputTimeZonesService : HCServiceBase
	{
		[ServiceMethodDescription("Query Input time zones")]
		[ServiceReturnType(typeof(GenericPagedResponse<InputTimeZone>))]
		public object Get(QueryInputTimeZones request)
		{
            IAdminSession session = this.AdminSession;
            // The caller may query under another permission; without one, the manage permission is
            // used.
            var permission = request.Permission ?? Permissions.Manage_Input_TimeZones; 
			using (var db = new MainDatabaseContext(session))
			{
                // The query is only composed here, and DefaultPagedResponse runs it inside the
                // using block while the context is still open, sorting by Name ascending unless
                // the request asks otherwise.
                var items = db.InputTimeZones
                    .FilterByPartitionAccess(session, permission)
					.FilterSoftDeleted()
					.OptionalFilter(request.Filter);

				return DefaultPagedResponse(items, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
			}
		}

        [RequiresAccessToAnyPartition(Permissions.Manage_Input_TimeZones)]
        [ServiceMethodDescription("Find a specific Input time zone")]
		[ServiceReturnType(typeof(GenericFindResponse<InputTimeZone>))]
		public object Get(FindInputTimeZones request)
		{
			IAdminSession session = this.AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				// TimeSpans are loaded eagerly so the returned record still carries its spans
				// after the context is disposed.
				InputTimeZone record = db.InputTimeZones.Include("TimeSpans")
                    .Where(a => a.Id == request.Id)
					.FilterByPartitionAccess(session, Permissions.Manage_Input_TimeZones)
					.FilterSoftDeleted()
					.FirstOrDefault();

				if (record == null)
				{
					return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("No Input Time Zone Found"));
				}

				return new GenericFindResponse<InputTimeZone>(record);
			}
		}

        [RequiresAccessToAnyPartition(Permissions.Manage_Input_TimeZones)]
        [ServiceMethodDescription("Delete a specific Input time zone")]
		[ServiceReturnType(typeof(GenericDeleteResponse))]
		public object Delete(DeleteInputTimeZones request)
		{
			IAdminSession session = this.AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var record = db.InputTimeZones.Where(a => a.Id == request.Id)
					.FilterByPartitionAccess(session, Permissions.Manage_Input_TimeZones)
					.FilterSoftDeleted()
					.FirstOrDefault();

				if (record == null)
				{
					return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("No Input Time Zone Found"));
				}

				// The zone is in use if any input configuration item of this customer references
				// it and sits on a panel that is not deleted; items on deleted panels do not block
				// the delete.
				if ((from r in db.IOInputConfigurationItems.BindCustomer(session.CustomerId)
					 where r.TimeZoneId == record.Id && r.ParentPanel.DeletedOn == null
					 select r).Any())
				{
					return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("Cannot delete a Input Time Zone that is in use", new string[] { "Id" }));
				}

				// The row is kept and only marked as deleted, so FilterSoftDeleted hides it from
				// later queries.
				record.DoSoftDelete();

				// The log call gets the same context and runs before SaveChanges.
				AdminLogFactory.InputTimeZoneActivity(db, ActivityType.Delete, session, record, null);

				db.SaveChanges();

				var ret = new GenericDeleteResponse();
				return ret;
			}
		}

        [RequiresAccessToAnyPartition(Permissions.Manage_Input_TimeZones)]
        [ServiceMethodDescription("Update a specific Input time zone")]
		[ServiceReturnType(typeof(GenericUpdateResponse))]
		public object Put(UpdateInputTimeZones request)
		{
			IAdminSession session = this.AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var record = db.InputTimeZones.Where(a => a.Id == request.Id)
					.FilterByPartitionAccess(session, Permissions.Manage_Input_TimeZones)
					.FilterSoftDeleted()
					.FirstOrDefault();

				if (record == null)
				{
					return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("No Input Time Zone Found"));
				}

				// Applies the supplied property values to the record, and runs ValidateUniqueName
				// as an extra check whenever Name is among them.
				record.Bind(
					request.Properties,
					db,
					ModelBinderCustomCheck<InputTimeZone>.Create(a => a.Name, ValidateUniqueName)
					);

				// Changes are gathered before SaveChanges, while the context still holds the
				// pending edits.
				AdminLogFactory.InputTimeZoneActivity(db, ActivityType.Modify, session, record, FindChanges<InputTimeZone, int>(db, record.Id, a => a.Entity.Id));

				// If validation fails, nothing is saved and the method returns null.
				if (this.Validate(record))
				{
					var changes = db.SaveChanges();
					var response = new GenericUpdateResponse { Changes = changes, Id = request.Id };
					return response;
				}
				return null;
			}
		}

		/// <summary>
		/// Passes any value that is not a string, including null. Otherwise it compares lowercased
		/// names: renaming to "Lobby" fails when another undeleted zone in the same partition is
		/// named "LOBBY". Because the record's own Id is excluded, keeping the current name passes.
		/// </summary>
		private ValidationResult ValidateUniqueName(MainDatabaseContext db, InputTimeZone record, PropertyInfo property, object value)
		{
			string name = value as string;
			if (name != null)
			{
				name = name.ToLower();
				if (db.InputTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == name).Any())
				{
					return new ValidationResult("The Name specified is already in use", new string[] { "Name" });
				}
			}
			return ValidationResult.Success;
		}

		[RequiresAccessToAnyPartition(Permissions.Manage_Input_TimeZones)]
        [ServiceMethodDescription("Update timespans within a Input time zone")]
		[ServiceReturnType(typeof(GenericUpdateResponse))]
		public object Put(UpdateTimeSpans request)
		{
			IAdminSession session = this.AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var record = db.InputTimeZones.Include("TimeSpans").Where(a => a.Id == request.Id)
					.FilterByPartitionAccess(session, Permissions.Manage_Input_TimeZones)
					.FilterSoftDeleted()
					.FirstOrDefault();

				if (record == null)
				{
					return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("No Input Time Zone Found"));
				}

				// Copying to a list first avoids changing the collection while it is being
				// enumerated. The old span rows are removed, so the request's list fully replaces
				// them, and an empty list leaves the zone with no spans.
				foreach (var ts in record.TimeSpans.ToList())
				{
					db.InputTimeSpans.Remove(ts);
				}
				record.TimeSpans.Clear();
				foreach (var ts in request.TimeSpans)
				{
					// Setting TimeZone links each new span back to its parent zone.
					record.TimeSpans.Add(new ProtectorNet.Db.InputTimeSpan(ts.DayOfWeek, ts.StartTime, ts.StopTime, ts.Mode) { TimeZone = record });
				}

                if (this.Validate(record))
                {
                    int changes = db.SaveChanges();
                    var response = new GenericUpdateResponse { Changes = changes, Id = request.Id };
                    return response;
                }
                return null;
            }
		}

        [RequiresAccessToAnyPartition(Permissions.Manage_Input_TimeZones)]
        [ServiceMethodDescription("Add a Input time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddInputTimeZone request)
        {
            IAdminSession session = this.AdminSession;
            var sanityTestPermission = Permissions.Manage_Input_TimeZones;
            sanityTestPermission.ToString();
            using (var db = new MainDatabaseContext(session))
            {
                // If the partition selection is rejected, nothing is added and null is returned.
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_Input_TimeZones))
                {
                    // A separate zone, with its own copies of the spans, is created for each
                    // partition; for example, PartitionIds [3, 7] produce two zones with the same
                    // name.
                    foreach (var partId in request.PartitionIds)
                    {
                        // If the name clashes in a later partition, the method returns before
                        // SaveChanges, so zones already added for earlier partitions are never
                        // saved.
                        if (db.InputTimeZones.Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).Any())
                        {
                            return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("A Input Time Zone with this name already exists. Name must be unique", new string[] { "Name" }));
                        }

                        var timezone = new InputTimeZone(request.Name, request.Description) { PartitionId = partId };
                        foreach (var ts in request.TimeSpans)
                        {
                            timezone.TimeSpans.Add(new ProtectorNet.Db.InputTimeSpan(ts.DayOfWeek, ts.StartTime, ts.StopTime, ts.Mode));
                        }

                        db.InputTimeZones.Add(timezone);
                        AdminLogFactory.InputTimeZoneActivity(db, ActivityType.Add, session, timezone, null);
                    }

                    // A single save writes every new zone and its log entries together; the
                    // response does not report the new ids.
                    db.SaveChanges();
                    var response = new GenericAddResponse();
                    return response;
                }
                return null;
            }
        }
    }
}
