/*
 * Provides elevator administration over ServiceStack: paged queries of elevators and floors,
 * lookup of one elevator, and add, update and delete of elevators, floors and the single reader an
 * elevator can carry. Each handler opens its own MainDatabaseContext for the admin session and
 * walks Sites, then Panels narrowed to ElevatorPanel, then Elevators and Floors, filtering by
 * partition permission and soft deletion at each level. It then changes tracked entities, writes
 * an AdminLogFactory entry and calls SaveChanges once. Any validation failure returns through
 * ReturnValidationError before SaveChanges, so that request's tracked changes are never stored.
 * The private Validate* methods serve as ModelBinder custom checks on updates and are called
 * directly when a floor is added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Reflection;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.ElevatorsService
{
	/// <summary>
	/// [Authenticate] turns away calls without a logged-in session before any handler runs. Each
	/// handler reads AdminSession first and passes it to every partition filter, context and
	/// activity log entry.
	/// </summary>
	[Authenticate]
	[ServiceDescription("Elevators Service", "Manage elevators")]
	public class ElevatorsService : HCServiceBase
	{
		#region Get

		/// <summary>
		/// Lists live floors the session may see. Floors are reached through the site, panel and
		/// elevator chain, so a live floor under a soft-deleted site, panel or elevator is left
		/// out. Only panels of type ElevatorPanel are followed.
		/// </summary>
		[ServiceMethodDescription("Query floors")]
		[ServiceReturnType(typeof(GenericPagedResponse<Floor>))]
		public object Get(QueryFloors request)
		{
			var session = AdminSession;
		    // When the request names no permission, Manage_Elevators is required on the
		    // partition.
		    var permission = request.Permission ?? Permissions.Manage_Elevators;
			using (var db = new MainDatabaseContext(session))
			{
				// With lazy loading off, only what the query itself selects is loaded; reading an
				// unloaded navigation property later fetches nothing.
				db.Configuration.LazyLoadingEnabled = false;
				var q = db.Sites.FilterByPartitionAccess(session, permission)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators).FilterSoftDeleted()
					.SelectMany(a => a.Floors)
					.FilterSoftDeleted()
					.OptionalFilter(request.Filter)
					.Select(a => new QueryFloorsData // projecting to singleton object to allow for hydration at DB level
					{
						Id = a.Id,
						Name = a.Name,
						ElevatorId = a.Parent.Id,
						ElevatorName = a.Parent.Name,
						Disabled = a.Disabled,
						ExpanderIndex = a.ExpanderIndex,
						FloorNumber = a.FloorNumber,
						FloorTimeZoneId = a.FloorTimeZoneId,
                        HolidayTimeZoneGroupId = a.HolidayTimeZoneGroupId,
                        RelayIndex = a.RelayIndex,
                        ParentPanelId = a.Parent.ParentPanelId,
                        PartitionId = a.Parent.ParentPanel.PartitionId,
                        ParentName = a.Parent.Name
					});
			    // This Where runs after the permission filter on the projected PartitionId, which
			    // is the partition of the floor's elevator panel. It can only narrow the rows
			    // already kept, so naming a partition outside the session's access yields an empty
			    // page, not an error.
			    if (request.PartitionId != null)
			    {
			        q = q.Where(e => e.PartitionId == request.PartitionId.Value);   
			    }
				// ParentName holds the elevator name, so floors are grouped by elevator and listed
				// by ascending FloorNumber within each. For example, Elevator A floors -1, 1, 2
				// come before Elevator B floor 1.
				return DefaultProjectedPagedResponse(q, request, 
                    new OrderByDefinition(OrderByDirection.Asc, "ParentName"),
                    new OrderByDefinition(OrderByDirection.Asc, "FloorNumber")
                    );
			}
		}

		/// <summary>
		/// Uses the same permission and soft-delete chain as the floor query. It returns Elevator
		/// entities directly, sorted by Name, and takes no partition argument.
		/// </summary>
		[ServiceMethodDescription("Query elevators")]
		[ServiceReturnType(typeof(GenericPagedResponse<Elevator>))]
		public object Get(QueryElevators request)
		{
			var session = AdminSession;
		    var permission = request.Permission ?? Permissions.Manage_Elevators;
			using (var db = new MainDatabaseContext(session))
			{
				db.Configuration.LazyLoadingEnabled = false;
				var q = db.Sites.FilterByPartitionAccess(session, permission)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators).FilterSoftDeleted()
					.OptionalFilter(request.Filter);
				return DefaultPagedResponse(q, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
			}
		}

		#endregion

		#region Post

		/// <summary>
		/// Adds one floor to an existing elevator that must be reachable under the session's
		/// Manage_Elevators partitions. The panel's relay map supplies the expander and relay
		/// indexes. Name, number, time zone and holiday group go through the same validators the
		/// update path uses, with null passed for the property.
		/// </summary>
		[ServiceMethodDescription("Add a floor")]
		[ServiceReturnType(typeof(GenericAddResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevators)]
		public object Post(AddFloor request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var parent = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Elevators)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators).FilterSoftDeleted()
					.Where(a => a.Id == request.ElevatorId)
					.IncludeProperties(w => w.Floors, w => w.ParentPanel)
					.FirstOrDefault();
				if (parent == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Elevator Found"));
				}

				//map relay coords
				var relaymap = parent.ParentPanel.CreateRelayMap(false);

			    // FindNextAvailableFloorForElevator returns the next free pair as a tuple, Item1
			    // used as the expander index and Item2 as the relay index. It returns null when no
			    // port is free, which ends the request before the floor is created.
			    var nxtPort = relaymap.FindNextAvailableFloorForElevator(request.ElevatorId);
			    if (nxtPort == null)
			    {
			        return ReturnValidationError(Request, Response, request,
			            new ValidationResult(string.Format("Unable to locate an available port for floor")));
			    }

				var item = new Floor
				{
					CustomerId = parent.ParentPanel.CustomerId,
					Parent = parent,
					Name = request.Name,
					FloorNumber = request.FloorNumber,
					FloorTimeZoneId = request.FloorTimeZoneId,
                    HolidayTimeZoneGroupId = request.HolidayTimeZoneGroupId,
                    ExpanderIndex = nxtPort.Item1,
                    RelayIndex = nxtPort.Item2
				};
		        // The floor joins both the elevator's Floors collection and the Floors set before
		        // validation. The validators query the database, so this unsaved floor is not
		        // among the rows they compare against. An early return leaves it unsaved because
		        // SaveChanges is never reached.
		        parent.Floors.Add(item);
				db.Floors.Add(item);
				var validationResult = ValidationResult.Success;
				// Checks run in the order name, number, time zone, holiday group, and only the
				// first failure is reported.
				if ((validationResult = ValidateUniqueFloorName(db, item, null, item.Name)) != ValidationResult.Success)
				{
					return ReturnValidationError(Request, Response, request, validationResult);
				}
				if ((validationResult = ValidateUniqueFloorNumber(db, item, null, item.FloorNumber)) != ValidationResult.Success)
				{
					return ReturnValidationError(Request, Response, request, validationResult);
				}
				if ((validationResult = ValidateFloorTimeZone(db, item, null, item.FloorTimeZoneId)) != ValidationResult.Success)
				{
					return ReturnValidationError(Request, Response, request, validationResult);
				}
                if ((validationResult = ValidateFloorHolidayGroup(db, item, null, item.HolidayTimeZoneGroupId)) != ValidationResult.Success)
                {
                    return ReturnValidationError(Request, Response, request, validationResult);
                }
				// Logging happens only after all four checks pass, and it receives the same
				// context before SaveChanges is called.
				AdminLogFactory.FloorActivity(db, ActivityType.Add, session, item);
				db.SaveChanges();
				// item.Id is read after SaveChanges, once the stored row's key is available to the
				// entity.
				return new GenericAddResponse { Id = item.Id };
			}
		}

		/// <summary>
		/// Creates an elevator on an elevator panel with one floor per requested number. If the
		/// panel's partition lacks them, it also seeds a default holiday group, floor time zones
		/// and a holiday time zone. Everything, seeded rows included, is saved in one SaveChanges
		/// at the end, so a failure in the floor loop leaves the partition unseeded.
		/// </summary>
		[ServiceMethodDescription("Add a Elevator")]
		[ServiceReturnType(typeof(GenericAddResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevators)]
		public object Post(AddElevator request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
                // The panel must be an ElevatorPanel the session can manage elevators on, not
                // soft-deleted, and bound to the session's customer. PanelModel, Customer and the
                // existing elevators with their floors are included before the panel is used
                // below.
                var parentPanel = db.Panels.FilterByPartitionAccess(session, Permissions.Manage_Elevators).OfType<ElevatorPanel>()
					.IncludeProperties(w => w.PanelModel, w => w.Customer, w => w.Elevators, w => w.Elevators.Select(e => e.Floors))
					.FilterSoftDeleted().BindCustomer(session.CustomerId)
					.Where(a => a.Id == request.ParentPanelId).FirstOrDefault();
				if (parentPanel == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("Unable to locate the Panel with the ID specified", new []{"ParentPanelId"}));
				}
				// Names are compared lower-cased among live elevators of the same customer on any
				// panel of the same site. So "Lobby" and "lobby" clash across panels of one site
				// but not across sites.
				if (db.Elevators.Any(a => a.CustomerId == session.CustomerId && a.ParentPanel.SiteId == parentPanel.SiteId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("A Elevator with this name already exists", new []{"Name"}));
				}
				// Counts live elevators on the requested panel and rejects the new one when 4
				// already exist. The error is attached to IndexOnPanel.
				if (db.Panels.FilterSoftDeleted().Where(a => a.Id == request.ParentPanelId).OfType<ElevatorPanel>().SelectMany(a => a.Elevators).FilterSoftDeleted().Count() >= 4)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("A max of {0} elevators is allowed per elevator panel", 4), new []{"IndexOnPanel"}));
				}
				var item = new Elevator(parentPanel.Customer, parentPanel, request.Name, request.Description, request.StartingFloorNumber, request.NumberOfFloors, false, false);
                item.ButtonSensing = request.ButtonSensing;
				db.Elevators.Add(item);

                #region Create Default Holiday Group If Needed
                // The partition's default holiday group is its live group with the lowest Id. Only
                // when the partition has none is a new group created, and that group goes to every
                // floor made below.
                var defaultHoliday = db.HolidayFloorGroups.Where(a => a.PartitionId == parentPanel.PartitionId && a.DeletedOn == null).OrderBy(a => a.Id).FirstOrDefault();
                if (defaultHoliday == null)
                {
                    defaultHoliday = new HolidayFloorGroup("Default Holiday Group", "Default holiday group")
                    {
                        PartitionId = parentPanel.PartitionId
                    };
                    db.HolidayFloorGroups.Add(defaultHoliday);
                }
                #endregion

                #region Create Default Time Zones, If Needed

                // As with the holiday group, the partition's lowest-Id live floor time zone
                // becomes the default for the new floors. When there is none, three zones are
                // created: locked, unlocked and card. Each gets one span per weekday covering
                // 00:00 to 23:59. The locked zone, created first, is the one assigned to the
                // floors.
                var defaultFloorTZ = db.FloorTimeZones.Where(a => a.PartitionId == parentPanel.PartitionId && a.DeletedOn == null).OrderBy(a => a.Id).FirstOrDefault();
                if (defaultFloorTZ == null)
                {
                    // Locked Always
                    defaultFloorTZ = new FloorTimeZone("Locked Always", "Floor is always locked")
                    {
                        PartitionId = parentPanel.PartitionId
                    };
                    db.FloorTimeZones.Add(defaultFloorTZ);
                    // Seven spans run Sunday through Saturday, all in Lockdown mode. They differ
                    // only in DayOfWeek; the StartTime and StopTime values are identical in every
                    // span.
                    defaultFloorTZ.TimeSpans.AddRange(new[]
				    {
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Lockdown
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Lockdown
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Lockdown
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Lockdown
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Lockdown
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Lockdown
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Lockdown
                        }
					});

                    // Unlocked Always
                    var unlocked = new FloorTimeZone("Unlocked Always", "Floor is always unlocked")
                    {
                        PartitionId = parentPanel.PartitionId
                    };
                    // The unlocked and card zones are saved with the rest, but no floor created in
                    // this request is given either of them.
                    db.FloorTimeZones.Add(unlocked);
                    unlocked.TimeSpans.AddRange(new[]
				    {
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Unlock
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Unlock
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Unlock
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Unlock
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Unlock
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Unlock
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Unlock
                        }
					});

                    // Card Always
                    var card = new FloorTimeZone("Card Always", "Floor is always card")
                    {
                        PartitionId = parentPanel.PartitionId
                    };
                    db.FloorTimeZones.Add(card);
                    card.TimeSpans.AddRange(new[]
				    {
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Card
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Card
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Card
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Card
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Card
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Card
                        },
                        new FloorTimeSpan(){ DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Card
                        }
					});
                }
                #endregion
				
                #region Create Floor Time Zones, if needed

                // If the partition has no live holiday floor group time zone, one is created with
                // a single all-day Lockdown span and no DayOfWeek set. The floors created below do
                // not reference it.
                var holidayTz = db.HolidayFloorGroupTimeZones.Where(a => a.PartitionId == parentPanel.PartitionId && a.DeletedOn == null).OrderBy(a => a.Id).FirstOrDefault();
                if (holidayTz == null)
                {
                    holidayTz = new HolidayFloorGroupTimeZone("Closed During Holiday", "Floor is in a secure state all day long")
                    {
                        PartitionId = parentPanel.PartitionId
                    };
                    db.HolidayFloorGroupTimeZones.Add(holidayTz);
                    holidayTz.TimeSpans.AddRange(new[]
				    {
                        new HolidayFloorGroupTimeSpan(){StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                                       StopTime = new DateTime(2012, 1,1,23,59,0), TimeSpanState = FloorTimeZoneMode.Lockdown
                        }
					});

                }

                #endregion

                // When the first floor is negative, number zero is skipped and each floor at or
                // above zero is shifted up by one. For StartingFloorNumber -2 and NumberOfFloors
                // 4, the loop runs i = -2, -1, 0, 1 and creates floors -2, -1, 1, 2, named "Floor
                // -2" to "Floor 2". A start of 0 or more gives no shift, so start 0 yields floors
                // 0, 1, 2, 3.
                var elevatorUsesZero = request.StartingFloorNumber < 0;
				// The loop runs NumberOfFloors times. A count of zero or less creates no floors,
				// and the elevator is saved with none.
				for (var i = request.StartingFloorNumber; 
                         i < request.StartingFloorNumber + request.NumberOfFloors; 
                         i++)
				{
					var floorNumber = i;
                    if (elevatorUsesZero && floorNumber >= 0)
					{
						floorNumber++; 
					}

					//map relay coords
					var relaymap = parentPanel.CreateRelayMap(false);

					// The relay map is built again from the panel on every pass and asked for a
					// port for item.Id, the elevator added above but not yet saved.
					var nxtPort = relaymap.FindNextAvailableFloorForElevator(item.Id);
					// Running out of ports partway through fails the whole request. Nothing is
					// saved: not the elevator, the earlier floors or the seeded zones and group.
					if (nxtPort == null)
					{
						return ReturnValidationError(Request, Response, request,
									new ValidationResult(string.Format("Unable to locate an available port for floor")));
					}
					// Time zone and holiday group are set as navigation references rather than
					// Ids. That way a zone or group created above in this request, which has no
					// stored key yet, is linked correctly when everything is saved.
					var floor = new Floor
					{
						CustomerId = parentPanel.CustomerId,
						Parent = item,
						Name = "Floor " + floorNumber,
						FloorNumber = floorNumber,
                        FloorTimeZone = defaultFloorTZ,
                        HolidayTimeZoneGroup = defaultHoliday,
                        ExpanderIndex = nxtPort.Item1,
                        RelayIndex = nxtPort.Item2
					};
					item.Floors.Add(floor);
					db.Floors.Add(floor);
				}
				AdminLogFactory.ElevatorActivity(db, ActivityType.Add, session, item);
				db.SaveChanges();
				return new GenericAddResponse { Id = item.Id };
			}
		}

		#endregion

		#region Delete

		/// <summary>
		/// Soft-deletes one floor of the named elevator. The floor must belong to
		/// request.ElevatorId, so a floor Id paired with the wrong elevator is reported as not
		/// found. Its one-time-run time zones are removed outright, and its MapObjects rows are
		/// deleted with SQL before the floor is marked deleted.
		/// </summary>
		[ServiceMethodDescription("Delete a floor")]
		[ServiceReturnType(typeof(GenericDeleteResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevators)]
		public object Delete(DeleteFloor request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var item = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Elevators)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators)
					.FilterSoftDeleted().Where(a => a.Id == request.ElevatorId)
					.SelectMany(a => a.Floors)
					.IncludeProperties(w => w.OTRTimeZones)
					.FilterSoftDeleted()
					.Where(a => a.Id == request.Id)
					.FirstOrDefault();
				if (item == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Found"));
				}
			    // ToList copies the collection first, because removing an entity from the set also
			    // takes it out of the navigation collection being iterated.
			    foreach (var otr in item.OTRTimeZones.ToList())
			    {
                    db.FloorOneTimeRunTimeZones.Remove(otr);
			    }
			    // ExecuteSqlCommand runs against the database at once, outside the change tracker,
			    // so these rows are gone whether or not the later SaveChanges succeeds. @p0 is
			    // bound to item.Id as a parameter.
			    db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE FloorId = @p0", item.Id);
				item.DoSoftDelete();
				AdminLogFactory.FloorActivity(db, ActivityType.Delete, session, item);
				db.SaveChanges();
				return new GenericDeleteResponse();
			}
		}

		/// <summary>
		/// Soft-deletes an elevator and what hangs from it. Each included floor is cleaned as
		/// DeleteFloor cleans one floor: time zones removed, map objects deleted, floor
		/// soft-deleted. The reader, if any, is soft-deleted, and camera associations are removed
		/// outright.
		/// </summary>
		[ServiceMethodDescription("Delete a elevator")]
		[ServiceReturnType(typeof(GenericDeleteResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevators)]
		public object Delete(DeleteElevator request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var result = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Elevators)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators)
					.FilterSoftDeleted()
					.Where(a => a.Id == request.Id)
					.IncludeProperties(w => w.Floors, w => w.Reader, w => w.Associations, w => w.Floors.Select(f => f.OTRTimeZones))
					.FirstOrDefault();
				if (result == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Elevator Found"));
				}
                foreach (var flr in result.Floors)
                {
                    foreach (var otr in flr.OTRTimeZones.ToList())
                    {
                        db.FloorOneTimeRunTimeZones.Remove(otr);
                    }
                    db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE FloorId = @p0", flr.Id);
                    flr.DoSoftDelete();
                }
				if (result.Reader != null)
				{
					result.Reader.DoSoftDelete();
				}
				// Associations are removed rather than soft-deleted. ToList copies the collection
				// because each Remove also alters it.
				foreach (var association in result.Associations.ToList())
				{
					db.CameraAssociations.Remove(association);
				}
				result.DoSoftDelete();
				AdminLogFactory.ElevatorActivity(db, ActivityType.Delete, session, result);
				db.SaveChanges();
				return new GenericDeleteResponse();
			}
		}

		/// <summary>
		/// Here request.Id is the elevator Id, not a reader Id. The elevator's reader is
		/// soft-deleted and its group assignments removed, and the Delete activity is logged before
		/// DoSoftDelete runs.
		/// </summary>
		[ServiceMethodDescription("Delete a reader")]
		[ServiceReturnType(typeof(GenericDeleteResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevators)]
		public object Delete(DeleteReader request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var result = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Elevators)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators)
					.FilterSoftDeleted()
					.Where(a => a.Id == request.Id)
					.IncludeProperties(w => w.Reader)
					.FirstOrDefault();
				if (result == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Elevator Found"));
				}
				var reader = result.Reader;
				if (reader == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Reader Found"));
				}
				AdminLogFactory.ReaderActivity(db, ActivityType.Delete, session, reader);
				reader.DoSoftDelete();
				// The reader's group assignments are deleted outright, copied with ToList first
				// because each Remove changes the collection.
				foreach (var assignment in reader.AssignedToGroups.ToList())
				{
					db.APGReaderAssignments.Remove(assignment);
				}
				db.SaveChanges();
				return new GenericDeleteResponse();
			}
		}

		#endregion 

		#region Find and Helper Code

		/// <summary>
		/// Returns one elevator with its live floors and its reader. Unlike the other handlers, the
		/// partition filter here gets no permission argument.
		/// </summary>
		[ServiceMethodDescription("Find a specific elevator")]
		[ServiceReturnType(typeof(GenericFindResponse<Elevator>))]
		public object Get(FindElevator request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				db.Configuration.LazyLoadingEnabled = false;
				var result = db.Sites.FilterByPartitionAccess(session)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators)
					.FilterSoftDeleted().Where(a => a.Id == request.Id)
					.IncludeProperties(w => w.Reader)
					.FirstOrDefault();
				if (result == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Elevator Found"));
				}
				// With lazy loading off, Floors stays unloaded unless loaded explicitly. This load
				// brings only floors whose DeletedOn is null, a filter an Include cannot apply.
				db.Entry(result)
					.Collection(a => a.Floors)
					.Query()
					.Where(u => u.DeletedOn == null)
					.Load();
				if (result.Reader != null)
				{
					// A soft-deleted reader is hidden from the response by nulling the reference.
					// SaveChanges is never called in this method, so the stored link is untouched.
					if (result.Reader.DeletedOn != null)
					{
						result.Reader = null;
					}
				}
				return new GenericFindResponse<Elevator>(result);
			}
		}

		#endregion

		#region Put

		/// <summary>
		/// Applies named property changes from request.Properties onto a live elevator through
		/// ModelBinder. The name and camera integrator checks run during binding, and the first
		/// failure arrives as InvalidPropertyValidationException. Changes are logged with
		/// FindChanges and saved only when Validate accepts the entity.
		/// </summary>
		[ServiceMethodDescription("Update a elevator")]
		[ServiceReturnType(typeof(GenericUpdateResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevators)]
		public object Put(UpdateElevator request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var result = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Elevators)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators)
					.FilterSoftDeleted()
					.Where(a => a.Id == request.Id)
					.IncludeProperties(e => e.ParentPanel)
					.FirstOrDefault();
				if (result == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Elevator Found"));
				}
				var cameraIntegratorReset = false;
				try
				{
                    // Setting CameraIntegratorId requires Manage_Cameras_And_Integration on the
                    // panel's partition. For a caller without it who is not a system admin, the
                    // first CameraIntegratorId property is overwritten with the current value.
                    // Binding then leaves the field unchanged instead of failing, and
                    // cameraIntegratorReset records that this happened.
                    if (request.Properties.Where(a =>a.Name == "CameraIntegratorId").Any())
                    {
                        // Partition permissions are compared as strings, so the enum value is
                        // converted with ToString first.
                        var permString = Permissions.Manage_Cameras_And_Integration.ToString();
                        if (!session.IsSysAdmin && !session.Partitions.Where(a => result.ParentPanel.PartitionId == a.Id && a.Permissions.Where(b => b == permString).Any()).Any())
                        {
                            request.Properties.Where(a => a.Name == "CameraIntegratorId").First().Value = result.CameraIntegratorId;
                            cameraIntegratorReset = true;
                        }
                    }
					ModelBinder.Bind(result, request.Properties, db,
						 ModelBinderCustomCheck<Elevator>.Create(a => a.Name, ValidateUniqueElevatorName),
						 ModelBinderCustomCheck<Elevator>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator)
						);
				}
				catch (InvalidPropertyValidationException b)
				{
					return ReturnValidationError(Request, Response, request, new[] { b.ValidationResult });
				}

                // Camera associations are dropped whenever CameraIntegratorId appears in the
                // request, except where the value was forced back to its current setting above.
                if (!cameraIntegratorReset && request.Properties.Where(a => a.Name == "CameraIntegratorId").Any())
                {
                    foreach (var association in result.Associations.ToList())
                    {
                        db.CameraAssociations.Remove(association);
                    }
                }

                // FindChanges is computed before SaveChanges is called, while the entity is still
                // tracked with its pending edits.
                AdminLogFactory.ElevatorActivity(db, ActivityType.Modify, session, result, FindChanges<Elevator, int>(db, result.Id, a => a.Entity.Id));

			    // When Validate rejects the elevator, null is returned and SaveChanges is skipped.
			    // The association removals above are then dropped along with the context.
			    if (Validate(result))
			    {
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
			    }
			    return null;
			}
		}

		/// <summary>
		/// Updates one floor of the named elevator from bound properties. Time zone, holiday group,
		/// number and name are each checked by their validator when that property is bound.
		/// </summary>
		[ServiceMethodDescription("Update a floor")]
		[ServiceReturnType(typeof(GenericUpdateResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevators)]
		public object Put(UpdateFloor request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				// Parent is included because the time zone and holiday group checks read
				// record.Parent.ParentPanel.PartitionId, and the floor number check reads
				// record.Parent.ParentPanelId.
				var result = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Elevators)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators).FilterSoftDeleted()
					.Where(a => a.Id == request.ElevatorId && a.DeletedOn == null)
					.SelectMany(a => a.Floors).FilterSoftDeleted()
					.Where(a => a.Id == request.Id)
					.IncludeProperties(w => w.Parent)
					.FirstOrDefault();
				if (result == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Found"));
				}
				try
				{
					ModelBinder.Bind(result, request.Properties, db,
						   ModelBinderCustomCheck<Floor>.Create(a => a.FloorTimeZoneId, ValidateFloorTimeZone),
                           ModelBinderCustomCheck<Floor>.Create(a => a.HolidayTimeZoneGroupId, ValidateFloorHolidayGroup),
						   ModelBinderCustomCheck<Floor>.Create(a => a.FloorNumber, ValidateUniqueFloorNumber),
						   ModelBinderCustomCheck<Floor>.Create(a => a.Name, ValidateUniqueFloorName)
						);
				}
				catch (InvalidPropertyValidationException a)
				{
					return ReturnValidationError(Request, Response, request, new[] { a.ValidationResult });
				}
				AdminLogFactory.FloorActivity(db, ActivityType.Modify, session, result, FindChanges<Floor, int>(db, result.Id, a => a.Entity.Id));
				if (Validate(result))
				{
					var changes = db.SaveChanges();
					return new GenericUpdateResponse { Changes = changes, Id = request.Id };
				}
				return null;
			}
		}

		/// <summary>
		/// Creates, revives or edits the single reader of an elevator, with request.Id taken as the
		/// elevator Id. A missing reader is created, a soft-deleted one is reset to defaults and
		/// undeleted, and then request properties are bound onto it.
		/// </summary>
		[ServiceMethodDescription("Update a reader")]
		[ServiceReturnType(typeof(GenericUpdateResponse))]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevators)]
		public object Put(UpdateReader request)
		{
			var session = AdminSession;
			using (var db = new MainDatabaseContext(session))
			{
				var result = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Elevators)
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
					.SelectMany(a => a.Elevators).FilterSoftDeleted()
					.Where(a => a.Id == request.Id)
					.IncludeProperties(a => a.Reader, a => a.ParentPanel)
					.FirstOrDefault();
				if (result == null)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("No Elevator Found"));
				}
				// Counts readers on the panel's other elevators where the elevator is live and its
				// reader exists and is not soft-deleted. If elevators A and B carry live readers,
				// updating C gives 2 and is rejected, while updating A gives 1 and passes. A panel
				// therefore ends up with at most two elevator readers.
				var count = db.Panels.OfType<ElevatorPanel>().SelectMany(p => p.Elevators, (p, e) => new { p, e }).Where(p => p.p.Id == result.ParentPanelId && p.e.Id != result.Id && p.e.DeletedOn == null && p.e.Reader != null && p.e.Reader.DeletedOn == null).Count();
				//make sure this reader fits on the panel
				if (count >= 2)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("No readers ports available. Panel supports {0} readers and {1} are used ", 2, count)));
				}
				//if the reader was deleted, but is being used again, we don't want to keep any legacy info around
				if (result.Reader == null)
				{
					//new reader
					result.Reader = new Reader {
						CustomerId = result.CustomerId,
						ParentPanelId = result.ParentPanelId,
					};
					db.Readers.Add(result.Reader);
					// The Add entry is logged before the request properties are bound onto the new
					// reader.
					AdminLogFactory.ReaderActivity(db, ActivityType.Add, session, result.Reader);
				}
				else
				{
					//reader exists already
					if (result.Reader.DeletedOn != null)
					{
						//being brought back.. clean out the bits
						result.Reader.SetDefaults();
						result.Reader.DeletedOn = null;
					}
				}
				try
				{
					ModelBinder.Bind(result.Reader, request.Properties, db,
						   ModelBinderCustomCheck<Reader>.Create(a => a.IndexOnPanel, ValidateUniqueReaderIndex),
						   ModelBinderCustomCheck<Reader>.Create(a => a.Name, ValidateUniqueReaderName)
						);
					// A reader created in this request has no stored key yet, so only an existing
					// or revived reader gets a Modify entry. A new one already has its Add entry.
					if (result.Reader.Id != 0)
					{
						AdminLogFactory.ReaderActivity(db, ActivityType.Modify, session, result.Reader, FindChanges<Reader, int>(db, result.Reader.Id, a => a.Entity.Id));
					}
				}
				catch (InvalidPropertyValidationException a)
				{
					return ReturnValidationError(Request, Response, request, new[] { a.ValidationResult });
				}
				// An IndexOnPanel equal to NumOfReadersSupported is accepted; only larger values
				// are rejected. The check runs after binding, so it sees the newly bound index.
				if (result.Reader.IndexOnPanel > result.ParentPanel.PanelModel.NumOfReadersSupported)
				{
					return ReturnValidationError(Request, Response, request, new ValidationResult("Exceeds Maximum Reader Ports on Panel", new[] { "IndexOnPanel" }));
				}
				if (Validate(result))
				{
					var changes = db.SaveChanges();
					return new GenericUpdateResponse { Changes = changes, Id = request.Id };
				}
				return null;
			}
		}

		#endregion

		#region Custom bind validation
		/// <summary>
		/// A null value clears the integrator and always passes. Otherwise the value is parsed with
		/// int.Parse and must name an integrator in a partition where the session can manage
		/// cameras. That integrator must also be in the same partition as the elevator's panel,
		/// which UpdateElevator includes for this check.
		/// </summary>
		private ValidationResult ValidateCameraIntegrator(MainDatabaseContext db, Elevator record, PropertyInfo property, object value)
        {
            var session = AdminSession;
            if (value == null)
            {
                return ValidationResult.Success;
            }
            var newId = int.Parse(value.ToString());
            if (!db.CameraIntegrators.FilterByPartitionAccess(session, Permissions.Manage_Cameras_And_Integration).Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId).Any())
            {
                return new ValidationResult("Camera Integrator Not Found", new[] { "CameraIntegratorId" });
            }
            return ValidationResult.Success;
        }


		/// <summary>
		/// Follows the same rule as AddElevator: another live elevator of the same customer on the
		/// same site with the same lower-cased name is a clash. The record's own Id is excluded,
		/// and a null value is not checked.
		/// </summary>
		private ValidationResult ValidateUniqueElevatorName(MainDatabaseContext db, Elevator record, PropertyInfo property, object value)
		{
			var newName = value as string;
			if (newName != null)
			{
				newName = newName.ToLower();
				if (db.Elevators.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).Any())
				{
					return new ValidationResult("The Name specified is already in use by another elevator", new []{ "Name" });
				}
			}
			return ValidationResult.Success;
		}
		/// <summary>
		/// Floor names must be unique per elevator (ParentlId) and customer, compared lower-cased.
		/// The record's own Id is excluded, so resubmitting a floor's current name passes.
		/// </summary>
		private ValidationResult ValidateUniqueFloorName(MainDatabaseContext db, Floor record, PropertyInfo property, object value)
		{
			var newName = value as string;
			if (newName != null)
			{
				newName = newName.ToLower();
				if (db.Floors.Where(a => a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName && a.ParentlId == record.ParentlId).Any())
				{
					return new ValidationResult("The Name specified is already in use by another floor", new []{"Name"});
				}
			}
			return ValidationResult.Success;
		}
		/// <summary>
		/// Floor numbers must be unique among live floors of the same customer, elevator and panel.
		/// A value whose string form does not parse as an int gives "Invalid Floor Number".
		/// </summary>
		private ValidationResult ValidateUniqueFloorNumber(MainDatabaseContext db, Floor record, PropertyInfo property, object value)
		{
			int newNumber;
			if (int.TryParse(value.ToString(), out newNumber))
			{
				if (db.Floors.Where(a => a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.ParentlId == record.ParentlId && a.Parent.ParentPanelId == record.Parent.ParentPanelId && a.FloorNumber == newNumber).Any())
				{
					return new ValidationResult(string.Format("The floor number specified ({0}) is already in use by another floor", newNumber), new[]{"FloorNumber"});
				}
			}
			else
			{
				return new ValidationResult("Invalid Floor Number", new[]{"FloorNumber"});
			}
			return ValidationResult.Success;
		}
		/// <summary>
		/// The time zone must be live, in a partition where the session holds Manage_Elevators, and
		/// in the partition of the floor's panel, reached through record.Parent.ParentPanel.
		/// </summary>
		private ValidationResult ValidateFloorTimeZone(MainDatabaseContext db, Floor record, PropertyInfo property, object value)
		{
			var session = AdminSession;

			var newId = int.Parse(value.ToString());
			if (!db.FloorTimeZones.FilterByPartitionAccess(session, Permissions.Manage_Elevators).FilterSoftDeleted().Where(a => a.Id == newId && a.PartitionId == record.Parent.ParentPanel.PartitionId).Any())
			{
				return new ValidationResult("Floor Time Zone Not Found", new[]{"FloorTimeZoneId"});
			}
			return ValidationResult.Success;
		}
        /// <summary>
        /// Applies the same rule to holiday groups: the group must be live, manageable by the
        /// session, and in the partition of the floor's panel.
        /// </summary>
        private ValidationResult ValidateFloorHolidayGroup(MainDatabaseContext db, Floor record, PropertyInfo property, object value)
        {
            var session = AdminSession;

            var newId = int.Parse(value.ToString());
            if (!db.HolidayFloorGroups.FilterByPartitionAccess(session, Permissions.Manage_Elevators).FilterSoftDeleted().Where(a => a.Id == newId && a.PartitionId == record.Parent.ParentPanel.PartitionId).Any())
            {
                return new ValidationResult("Holiday Group Not Found", new[] { "HolidayTimeZoneGroupId" });
            }
            return ValidationResult.Success;
        }
		/// <summary>
		/// Reader names must be unique per site among live readers of the same customer, compared
		/// lower-cased. record.ParentPanel must be loaded to read the site.
		/// </summary>
		private ValidationResult ValidateUniqueReaderName(MainDatabaseContext db, Reader record, PropertyInfo property, object value)
		{
			var newName = value as string;
			if (newName != null)
			{
				newName = newName.ToLower();
				if (db.Readers.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).Any())
				{
					return new ValidationResult("The Name specified is already in use by another reader", new []{"Name"});
				}
			}
			return ValidationResult.Success;
		}
		/// <summary>
		/// A panel port holds one live reader. Another live reader of the same customer on the same
		/// panel with the same IndexOnPanel fails the check, while the record itself is excluded by
		/// Id.
		/// </summary>
		private ValidationResult ValidateUniqueReaderIndex(MainDatabaseContext db, Reader record, PropertyInfo property, object value)
		{
			var newIndex = int.Parse(value.ToString());
			if (db.Readers.Where(a => a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.IndexOnPanel == newIndex && a.ParentPanelId == record.ParentPanelId).Any())
			{
				return new ValidationResult("The Port specified is already in use by another reader", new []{"Name"});
			}
			return ValidationResult.Success;
		}
		#endregion
	}
}
