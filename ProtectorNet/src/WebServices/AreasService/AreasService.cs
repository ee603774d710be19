/*
 * Handles area and anti-passback (APB) endpoints. Each handler reads the AdminSession and opens
 * one MainDatabaseContext for the request. Queries are scoped to the administrator's customer and
 * to the partitions where they hold a given permission, and the handler returns either a response
 * object or a validation error. APB resets go to an IAPBManager from IOC, but only after the
 * target user or site is found among what the administrator may manage. Add, update and delete of
 * areas call AdminLogFactory with the same context before SaveChanges, and new area numbers come
 * from FindNextAvailableAreaForSite.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Reflection;
using ProtectorNet.APB;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.Common.Web;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.AreasService {
	/// <summary>
	/// The Authenticate attribute applies to every handler in the class, so none of them runs
	/// without an authenticated session behind AdminSession.
	/// </summary>
	[Authenticate]
	[ServiceDescription("Areas Service", "Manage areas within your system")]
	public class AreasService : HCServiceBase {

		[ServiceMethodDescription("Reset all of a users APB positions")]
		[ServiceReturnType(typeof (ResetUsersAPBResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_APB)]
		public object Post(ResetUsersAPB request) {

			var administrator = AdminSession;

			using (var dbc = new MainDatabaseContext(administrator)) {

				// The user is reached only through non-deleted partitions of the administrator's
				// customer where they hold Manage_APB, so a user outside that scope gets "No User
				// Found" instead of a reset.
				var user =
					dbc.Partitions.BindCustomer(administrator.CustomerId)
						.FilterSoftDeleted()
						.FilterPartitionByAccess(administrator, Permissions.Manage_APB)
						.SelectMany(a => a.Users)
						.Where(a => a.Id == request.UserId)
						.FirstOrDefault();

				if (user == null) {
					return
						ReturnValidationError(
							Request, Response, request,
							new ValidationResult("No User Found", new[] { "Id" })
						);
				}

				var apbManager = IOC.R<IAPBManager>(true);

				// request.SiteId is passed to the manager as given; only the user was checked
				// against the administrator's access above.
				apbManager.ClearUserStatesByUser(administrator, user.Id, request.SiteId);
			}

			return new ResetUsersAPBResponse();
		}

		[ServiceMethodDescription("Reset all APB Positions within a site")]
		[ServiceReturnType(typeof (ResetSitesAPBResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_APB)]
		public object Post(ResetSitesAPB request) {

			var administrator = AdminSession;

			using (var dbc = new MainDatabaseContext(administrator)) {

				// Unlike the user lookup, soft-deleted sites are filtered too, so a deleted site
				// in an accessible partition cannot be reset.
				var site =
					dbc.Partitions.BindCustomer(administrator.CustomerId)
						.FilterSoftDeleted()
						.FilterPartitionByAccess(administrator, Permissions.Manage_APB)
						.SelectMany(a => a.Sites)
						.FilterSoftDeleted()
						.Where(a => a.Id == request.SiteId)
						.FirstOrDefault();

				if (site == null) {
					return
						 ReturnValidationError(
							 Request, Response, request,
							 new ValidationResult("No Site Found", new[] { "Id" })
						 );
				}

				var apbManager = IOC.R<IAPBManager>(true);

				apbManager.ClearUserStatesBySite(administrator, site.Id);
			}

			return new ResetSitesAPBResponse();
		}

		[ServiceMethodDescription("Get Area configuration by site and partition")]
		[ServiceReturnType(typeof(GetAreaOverviewResponse))]
		[RequiresAccessToAnyPartition(Permissions.Reporting_APB)]
		public object Get(GetAreaOverview request) {

			var administrator = AdminSession;

			using (var dbc = new MainDatabaseContext(administrator)) {

				// Builds a partition, site, area tree in one projection. Deleted sites and areas
				// are dropped, and sites and areas are ordered by name. Only area numbers 1 to 254
				// are shown, so the default area 0 and number 255 never appear.
				var results = dbc.Partitions.FilterPartitionByAccess(administrator, Permissions.Reporting_APB)
					.FilterSoftDeleted()
					.BindCustomer(administrator.CustomerId)
					.Select(a => new GetAreaOverviewResponse.PartitionDefinition {
						Id = a.Id,
						Name = a.Name,
						Sites = a.Sites
									.Where(b => b.DeletedOn == null)
									.OrderBy(b => b.Name)
									.Select(b => new GetAreaOverviewResponse.SiteDefinition {
										Id = b.Id,
										Name = b.Name,
										Areas =
											b.Areas.Where(
												c =>
													c.DeletedOn == null && c.AreaNumber > 0 &&
													c.AreaNumber < 255)
												.OrderBy(c => c.Name)
												.Select(c => new GetAreaOverviewResponse.AreaDefinition {
													AreaNumber = c.AreaNumber,
													Id = c.Id,
													Name = c.Name
												})
												.ToList()
									})
									.ToList()
					});

				return new GetAreaOverviewResponse() {
					Results = results.ToList()
				};
			}
		}

		[ServiceMethodDescription("Query areas by user")]
		[ServiceReturnType(typeof(QueryAreasByUserResponse))]
		public object Get(QueryAreasByUser request) {
			var administrator = AdminSession;

			using (var db = new MainDatabaseContext(administrator)) {

				// Lists one user's positions across sites the administrator can see with
				// Reporting_APB. There is no expiry filter here, so expired positions are
				// included. The default sort is site, area, first name, then last name.
				var q =
					db.Sites
						.BindCustomer(administrator.CustomerId)
						.FilterByPartitionAccess(administrator, Permissions.Reporting_APB)
						.SelectMany(a => a.APBUserPositions)
						.Where(a => a.UserId == request.UserId)
						.Select(a => new APBUserPositionViewModel {
							AreaId = a.AreaId,
							AreaName = a.Area.Name,
							AreaNumber = a.Area.AreaNumber,
							SiteId = a.SiteId,
							SiteName = a.Site.Name,
							UserFirstName = a.User.FirstName,
							UserId = a.User.Id,
							UserLastName = a.User.LastName,
							UpdatedOn = a.UpdatedOn,
							ExpiresOn = a.ExpiresOn
						});

				return
					DefaultPagedResponse<APBUserPositionViewModel>(q, request,
						new OrderByDefinition(OrderByDirection.Asc, "SiteName"),
						new OrderByDefinition(OrderByDirection.Asc, "AreaName"),
						new OrderByDefinition(OrderByDirection.Asc, "UserFirstName"),
						new OrderByDefinition(OrderByDirection.Asc, "UserLastName")
					);
			}
		}

		[ServiceMethodDescription("Query users by area")]
		[ServiceReturnType(typeof (GenericPagedResponse<APBUserPositionViewModel>))]
		public object Get(QueryUsersByArea request) {

			var administrator = AdminSession;

			using (var db = new MainDatabaseContext(administrator)) {

				var q =
					db.Sites
						.BindCustomer(administrator.CustomerId)
						.FilterByPartitionAccess(administrator, Permissions.Reporting_APB)
						.SelectMany(a => a.APBUserPositions);

				// Don't allow people to query all positions
				IQueryable<APBUserPositionViewModel> res;
				// A null or empty AreaIds list gets an empty paged response, so a request can
				// never list positions across all areas. AreaId is nullable, so the ids are cast
				// to int? to make Contains compare like with like.
				if (request.AreaIds != null && request.AreaIds.Count > 0) {
					var areaIds = request.AreaIds.Select(i => (int?)i).ToList();
					q = q.Where(a => areaIds.Contains(a.AreaId));
				} else {
					res = new List<APBUserPositionViewModel>().AsQueryable();

					return DefaultPagedResponse<APBUserPositionViewModel>(res, request,
																		  new OrderByDefinition(OrderByDirection.Asc, "SiteName"),
																		  new OrderByDefinition(OrderByDirection.Asc, "AreaName"),
																		  new OrderByDefinition(OrderByDirection.Asc, "UserFirstName"),
																		  new OrderByDefinition(OrderByDirection.Asc, "UserLastName")
					);
				}

				// Unless Expired is set, only positions with no expiry or an expiry still ahead
				// are kept. now is taken once, so the whole query uses one fixed instant, and a
				// position expiring exactly at that instant is excluded.
				if (!request.Expired) {
					var now = DateTime.UtcNow;

					q = q.Where(a => (a.ExpiresOn == null || a.ExpiresOn > now));
				}

				res = q
					.Select(a => new APBUserPositionViewModel {
						AreaId = a.AreaId,
						AreaName = a.Area.Name,
						AreaNumber = a.Area.AreaNumber,
						SiteId = a.SiteId,
						SiteName = a.Site.Name,
						UserFirstName = a.User.FirstName,
						UserId = a.User.Id,
						UserLastName = a.User.LastName,
						UpdatedOn = a.UpdatedOn,
						ExpiresOn = a.ExpiresOn
					});

				// The filter runs after the projection, so its fields refer to
				// APBUserPositionViewModel properties such as SiteName, not entity columns.
				if (request.Filter != null) {
					res = res.OptionalFilter(request.Filter);
				}


				return
					DefaultPagedResponse<APBUserPositionViewModel>(res, request,
						new OrderByDefinition(OrderByDirection.Asc, "SiteName"),
						new OrderByDefinition(OrderByDirection.Asc, "AreaName"),
						new OrderByDefinition(OrderByDirection.Asc, "UserFirstName"),
						new OrderByDefinition(OrderByDirection.Asc, "UserLastName")
					);
			}
		}

		[ServiceMethodDescription("Query areas")]
		[ServiceReturnType(typeof(GenericPagedResponse<Area>))]
		public object Get(QueryArea request) {

			var administrator = AdminSession;

			using (var dbc = new MainDatabaseContext(administrator)) {

				// Unlike the overview, this query keeps every non-deleted area, including area
				// number 0. SiteId and PartitionId narrow the results only when supplied.
				var q =
					dbc.Areas
						.FilterSoftDeleted()
						.FilterByPartitionAccess(administrator, Permissions.Manage_Sites);

				if (request.SiteId != null) {
					q = q.Where(e => e.SiteId == request.SiteId.Value);
				}

				if (request.PartitionId != null) {
					q = q.Where(e => e.PartitionId == request.PartitionId.Value);
				}

				q = q.OptionalFilter(request.Filter);

				var result =
					q.Select(
						e => new AreaResponse {
							Id = e.Id,
							Name = e.Name,
							Description = e.Description,
							AreaNumber = e.AreaNumber,
							PartitionId = e.PartitionId,
							Site = e.Site.Name,
							SiteId = e.SiteId
						});

				return DefaultPagedResponse(result, request,
				                            new OrderByDefinition(OrderByDirection.Asc, "Name")
				);
			}
		}


		[ServiceMethodDescription("Query areas definitions by privilege")]
		[ServiceReturnType(typeof(GenericPagedResponse<AreaDefinition>))]
		public object Get(QueryAreaByPrivilege request) {
			var administrator = AdminSession;

			// Falls back to Manage_Sites when no permission is given, so callers can list areas
			// visible under another privilege.
			var privilege = !request.Permission.HasValue ? Permissions.Manage_Sites : request.Permission.Value;

			using (var dbc = new MainDatabaseContext(administrator)) {

				var q =
					dbc.Areas
						.FilterSoftDeleted()
						.FilterByPartitionAccess(administrator, privilege);

				if (request.SiteId.HasValue) {
					q = q.Where(e => e.SiteId == request.SiteId.Value);
				}

				if (request.PartitionId != null) {
					q = q.Where(e => e.PartitionId == request.PartitionId.Value);
				}

				q = q.OptionalFilter(request.Filter);

				var result =
					q.Select(
						a =>
						new AreaDefinition {
							Id = a.Id,
							Name = a.Name,
							SiteId = a.SiteId
						});

				return DefaultProjectedPagedResponse<AreaDefinition, Area>(result, request,
																				  new OrderByDefinition(OrderByDirection.Asc, "Name"));
			}
		}

		[RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
		[ServiceMethodDescription("Find a specific area")]
		[ServiceReturnType(typeof(GenericFindResponse<Area>))]
		public object Get(FindArea request) {

			var administrator = AdminSession;

			using (var dbc = new MainDatabaseContext(administrator)) {
				// SiteId must be set; reading Value on a null nullable throws
				// InvalidOperationException before any query runs.
				var siteId = request.SiteId.Value;

				// Both the id and the site must match, so an area id paired with the wrong site is
				// reported as "No Area Found".
				var result =
					dbc.Areas
						.Where(a => (a.Id == request.Id) && (a.SiteId == siteId))
						.FilterSoftDeleted()
						.FilterByPartitionAccess(administrator, Permissions.Manage_Sites)
						.FirstOrDefault();

				if (result == null) {
					return
						ReturnValidationError(
							Request, Response, request,
							new ValidationResult("No Area Found", new[] { "Id" })
						);
				}

				return new GenericFindResponse<Area>(result);
			}
		}

		[RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
		[ServiceMethodDescription("Delete a area")]
		[ServiceReturnType(typeof(GenericDeleteResponse))]
		public object Delete(DeleteArea request) {

			var administrator = AdminSession;

			using (var dbc = new MainDatabaseContext(administrator)) {

				var area =
					dbc.Areas
						.Where(a => (a.Id == request.Id))
						.FilterSoftDeleted()
						.FilterByPartitionAccess(administrator, Permissions.Manage_Sites)
						.FirstOrDefault();

				if (area == null) {
					return
						ReturnValidationError(
							Request, Response, request,
							new ValidationResult("No Area Found", new[] { "Id" }));
				}

				// Area number 0 is the site's default area and is rejected here.
				// FindNextAvailableAreaForSite never hands out 0, so it is never recreated through
				// AddArea.
				if (area.AreaNumber == 0) {
					return
						ReturnValidationError(
							Request, Response, request,
							new ValidationResult("The default area may not be deleted", new[] { "Id" }));
				}

				// kinda expensive but I wanted to show this id they want to remove a door that is being used by an area
				var door = dbc.Doors.Cast<Door>().FirstOrDefault(d => (d.DeletedOn == null && d.ParentPanel.DeletedOn == null) && (d.InsideAreaId == area.Id || d.OutsideAreaId == area.Id));

				// Any non-deleted door on a non-deleted panel that uses this area as its inside or
				// outside area blocks the delete, and the message names the first such door found.
				if (door != null) {
					return ReturnValidationError(
						Request, Response, request,
						new ValidationResult(string.Format("Cannot delete area because it is in use by door {0}", door.Name), new[] { "Id" })
					);
				}

				
				// The area is only marked deleted, so its row and id remain. The map-object DELETE
				// runs against the database at once rather than waiting for SaveChanges.
				area.DoSoftDelete();
				
				// remove any map object that may have been orphanded by the delete
				dbc.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE AreaId = @p0", area.Id);

				// log administrative activity.
				AdminLogFactory.AreaActivity(dbc, ActivityType.Delete, administrator, area, null);


				// Persists the soft delete together with whatever the admin log call added to this
				// context.
				dbc.SaveChanges();

				return new GenericDeleteResponse();
			}
		}

		[RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
		[ServiceMethodDescription("Add a area")]
		[ServiceReturnType(typeof(GenericAddResponse))]
		public object Post(AddArea request) {

			// This must equal the AvailablePermissionId stored in PartitionPrivileges, since the
			// site lookup below compares against it as text.
			const string perm = "Manage_Sites";

			var session = AdminSession;

			using (var dbc = new MainDatabaseContext(session)) {
				// Reading Value throws InvalidOperationException when SiteId is null.
				var siteId = request.SiteId.Value;

				// Names are compared case-insensitively within the site among non-deleted areas,
				// so "Lobby" clashes with an existing "lobby".
				var alreadyExists =
					dbc.Areas
						.FilterSoftDeleted()
						.FilterByPartitionAccess(session, Permissions.Manage_Sites)
						.Where(a => a.Name.ToLower() == request.Name.ToLower() && a.SiteId == siteId)
						.Any();

				if (alreadyExists) {
					return
						ReturnValidationError(
							Request, Response, request,
							new ValidationResult("A Area with this name already exist", new[] { "Name" })
						);
				}

				// The site must be non-deleted and accessible. A non-sysadmin also needs a
				// Manage_Sites privilege row for that exact partition, not just access to any
				// partition.
				var site =
					dbc.Sites
						.FilterSoftDeleted()
						.FilterByPartitionAccess(session, Permissions.Manage_Sites)
						.Where(p => p.Id == siteId &&
							(session.IsSysAdmin || p.Partition.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any()))
						.FirstOrDefault();

				if (site == null) {
					return
						ReturnValidationError(
							Request, Response, request,
							new ValidationResult("Invalid Site Specified or no permission to add areas", new[] { "SiteId" })
						);
				}

				// Null means numbers 1 to 253 are all taken on this site.
				var nextAvailableArea = FindNextAvailableAreaForSite(dbc, siteId);
				if (nextAvailableArea == null) {
					return
						ReturnValidationError(
							Request, Response, request,
							new ValidationResult("No more areas available for this site", new[] { "SiteId" })
						);
				}

				// The new area takes its partition from the site, so it always lives in the site's
				// partition regardless of the request.
				var area = new Area(request.Name, nextAvailableArea.Value, request.Description) {
					PartitionId = site.PartitionId,
					SiteId = site.Id
				};

				dbc.Areas.Add(area);

				// log administrative activity.
				AdminLogFactory.AreaActivity(dbc, ActivityType.Add, session, area, null);


				dbc.SaveChanges();

				// Read after SaveChanges so the response carries the key the database assigned.
				return new GenericAddResponse() {
					Id = area.Id
				};
			}
		}

		
		/// <summary>
		/// Returns the lowest unused area number from 1 to 253 (0xFE is 254, and the loop stops
		/// below it), or null when all are used. Numbers of soft-deleted areas count as free. For
		/// existing numbers {0, 1, 2, 4} the loop skips 1 and 2 and returns 3.
		/// </summary>
		private int? FindNextAvailableAreaForSite(MainDatabaseContext db, int siteId) {
			var existing = db.Areas.Where(a => a.SiteId == siteId && a.DeletedOn == null).Select(a => a.AreaNumber).Distinct().ToList();

			for (int i = 1; i < 0xFE; i++) {
				if (!existing.Contains(i))
					return i;
			}

			// no more available
			return null;
		}



		[RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
		[ServiceMethodDescription("Update a area")]
		[ServiceReturnType(typeof(GenericUpdateResponse))]
		public object Put(UpdateArea request) {

			var administrator = AdminSession;

			using (var dbc = new MainDatabaseContext(administrator)) {

				var result =
					dbc.Areas
						.Where(a => a.Id == request.Id)
						.FilterSoftDeleted()
						.FilterByPartitionAccess(administrator, Permissions.Manage_Sites)
						.FirstOrDefault();

				if (result == null) {
					return
						ReturnValidationError(
							Request, Response, request,
							new ValidationResult("No Area Found", new[] { "Id" })
						);
				}

				// Copies request.Properties onto the tracked entity, with ValidateUniqueName
				// checking the Name property during binding. The log call runs next, before
				// anything is saved, and SaveChanges happens only if Validate passes; otherwise
				// the handler returns null without saving.
				result.Bind(
					request.Properties, dbc,
					ModelBinderCustomCheck<Area>.Create(a => a.Name, ValidateUniqueName)
				);

				// log administrative activity.
				AdminLogFactory.AreaActivity(dbc, ActivityType.Modify, administrator, result, FindChanges<Area, int>(dbc, result.Id, a => a.Entity.Id));

				if (Validate(result)) {
					
					var changes = dbc.SaveChanges();

					return new GenericUpdateResponse {
						Changes = changes,
						Id = request.Id
					};
				}

				return null;
			}
		}

		/// <summary>
		/// A null or non-string value passes. Otherwise the lowercased name is compared with other
		/// non-deleted areas on the same site, excluding this record, so re-saving an area under
		/// its own name succeeds. Renaming to "LOBBY" fails when another area on the site is named
		/// "Lobby".
		/// </summary>
		private ValidationResult ValidateUniqueName(MainDatabaseContext db, Area record, PropertyInfo property, object value) {

			var name = value as string;
			if (name != null) {
				name = name.ToLower();
				var nameAlreadyInUse =
					db.Areas.Where(a => a.SiteId == record.SiteId && a.DeletedOn == null && a.Id != record.Id && a.Name.ToLower() == name)
						.Any();

				if (nameAlreadyInUse) {
					return new ValidationResult("The Name specified is already in use by another area", new[] { "Name" });
				}
			}


			return ValidationResult.Success;
		}

	}
}
