/*
 * Authenticated service endpoints list, find, add, update, delete and run action plans and their
 * triggers for the session's customer. Each handler takes the admin session and opens a
 * MainDatabaseContext for it. It narrows queries by soft deletion, partition access and customer,
 * and returns a validation error when a record is missing or input is rejected. Writes add an
 * admin log entry to the same context before SaveChanges. Only after a successful save do they
 * clear the linking cache for the affected plan or trigger type, or cancel and reschedule timer
 * tasks keyed "TenantId::TriggerId". Plan contents are encrypted on update with the customer's key
 * and the plan's salt, and are decrypted on find for system admins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Linking.DocGenerator;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Parsers;
using ProtectorNet.TaskManager;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.LinkingService
{
    /// <summary>
    /// Every endpoint needs an authenticated session. Methods also marked RequiresSysAdmin are
    /// limited to system admins, while list, find and execute instead rely on the partition filters
    /// inside their queries.
    /// </summary>
    [ServiceDescription("Action Plan Service", "Manage global linking configuration")]
    [Authenticate]
    public class ActionPlanService : HCServiceBase
    {
        /// <summary>
        /// Used only by the execute endpoint; the timer callbacks below obtain their own linking
        /// manager when they fire rather than using this field.
        /// </summary>
        private ILinkingManager linkingManager = IOC.R<ILinkingManager>(true);
        /// <summary>
        /// Each write clears this cache only after SaveChanges returns, so a save that throws
        /// leaves cached plans and triggers as they were.
        /// </summary>
        private ILinkingCachedDataManager linkingCacheClient = IOC.R<ILinkingCachedDataManager>(true);
        [ServiceMethodDescription("Query actions available to an action plan")]
        [ServiceReturnType(typeof(ActionDefinitionResponse))]
        [RequiresSysAdmin]
        public object Get(ActionDefinitionRequest request)
        {
            // ToList materialises the generated definitions, so the response carries a finished
            // list rather than a deferred sequence.
            var generator = new Generator();
            return new ActionDefinitionResponse()
            {
                Results = generator.Generate().ToList()
            };
        }

        [ServiceMethodDescription("Query all available action plans")]
        [ServiceReturnType(typeof(GenericPagedResponse<ActionPlan>))]
        public object Get(ListActionPlanRequest request)
        {
            var session = AdminSession;
            using (var ctx = new MainDatabaseContext(session, -1))
            {
                // The query runs in the database up to ToList: soft-deleted plans are removed,
                // partition access is checked against the three permissions, the customer is
                // bound, and the request filter is applied. Non-admins keep only System plans.
                // After ToList, a high-security plan survives only for a system admin or when the
                // session's partition with the plan's PartitionId lists
                // "Execute_High_Security_ActionPlans". A non-admin whose partition 5 lacks it sees
                // normal plans in 5 but not high-security ones. The projection hides Contents from
                // non-admins and reports Salt as 0.
                var items =
                    ctx.ActionPlans
                        .FilterSoftDeleted()
                        .FilterByPartitionAccessWithFailover(session,
                                                             Permissions.Execute_High_Security_ActionPlans,
                                                             Permissions.Execute_Normal_Security_ActionPlans,
                                                             Permissions.Reporting_ActionPlans)
                        .BindCustomer(session.CustomerId)
                        .OptionalFilter(request.Filter)
                        //only system action plans should be visible to non-system admin users
                        .Where(e => session.IsSysAdmin || e.PlanType == ActionPlanType.System)
                        .ToList()
                        .Where(f => !f.HighSecurity ||
                                     (session.IsSysAdmin ||
                                      (session.Partitions.Any(g => g.Id == f.PartitionId) &&
                                       session.Partitions.FirstOrDefault(g => g.Id == f.PartitionId)
                                              .Permissions.Contains("Execute_High_Security_ActionPlans"))))
                        .Select(a => new ActionPlan()
                        {
                            Contents = session.IsSysAdmin ? a.Contents : null,
                            CreatedOn = a.CreatedOn,
                            CustomerId = a.CustomerId,
                            Description = a.Description,
                            HighSecurity = a.HighSecurity,
                            Id = a.Id,
                            Name = a.Name,
                            PartitionId = a.PartitionId,
                            PlanType = a.PlanType,
                            Salt = 0
                        }).AsQueryable();

                // The projection is already held in memory, so paging and the default ascending
                // Name order run over the whole filtered list rather than in SQL.
                return DefaultPagedResponse(items, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [ServiceMethodDescription("Find a specific action plan")]
        [ServiceReturnType(typeof(GenericFindResponse<ActionPlan>))]
        public object Get(FindActionPlanRequest request)
        {
            var session = AdminSession;
            using (var ctx = new MainDatabaseContext(session, -1))
            {

                // First throws if the session's customer row is missing. The customer is loaded
                // for every caller, though its AKey is used only for the system-admin decryption
                // below.
                var customer = ctx.Customers.Where(a=>a.Id == session.CustomerId).First();
                // FirstOrDefault yields null both when the id does not exist and when any filter
                // excludes it, so both cases give the same "No Action Plan Found" error.
                var item =
                    ctx.ActionPlans
                       .FilterSoftDeleted()
                       .FilterByPartitionAccessWithFailover(session,
                                                            Permissions.Execute_High_Security_ActionPlans,
                                                            Permissions.Execute_Normal_Security_ActionPlans,
                                                            Permissions.Reporting_ActionPlans)
                       .Where(a => a.Id == request.Id)
                       .BindCustomer(session.CustomerId)
                       .FirstOrDefault();

                if (item == null)
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("No Action Plan Found", new[] { "Id" }));
                }

                // The plan is a tracked entity, but this method never calls SaveChanges. Clearing
                // or decrypting Contents therefore changes only what is returned, not the stored
                // row.
                if (!session.IsSysAdmin)
                {
                    item.Contents = null;
                }
                else
                {
                    // A zero salt marks contents that were never encrypted, because the update
                    // path assigns a salt before encrypting. Such plans, and plans with null
                    // Contents, are returned as stored.
                    if (item.Salt != 0 && item.Contents != null)
                    {
                        // Pairs with the Encrypt call in the update handler, using the same key
                        // (AKey bytes read as ASCII) and the same salt text (the decimal form of
                        // Salt, e.g. 4711 becomes "4711"). Changing either side's key or salt
                        // formatting makes existing plans unreadable.
                        item.Contents = RijndaelEncrypter.Decrypt(item.Contents, System.Text.Encoding.ASCII.GetString(customer.AKey), item.Salt.ToString());
                    }
                }

                return new GenericFindResponse<ActionPlan>(item);
            }
        }

        [ServiceMethodDescription("Delete a action plan")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [RequiresSysAdmin]
        public object Delete(DeleteActionPlanRequest request)
        {
            var session = AdminSession;
            using (var ctx = new MainDatabaseContext(session, -1))
            {
                // Unlike find, this lookup has no partition filter. Access rests on the
                // RequiresSysAdmin attribute and the customer binding.
                var item =
                    ctx.ActionPlans
                       .FilterSoftDeleted()
                       .Where(a => a.Id == request.Id)
                       .BindCustomer(session.CustomerId)
                       .FirstOrDefault();

                if (item == null)
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("No Action Plan Found", new[] { "Id" }));
                }

                // Any trigger row with this ActionPlanId blocks deletion, so a plan's triggers
                // have to be deleted before the plan.
                if (ctx.ActionPlanTriggers.Where(e => e.ActionPlanId == item.Id).FirstOrDefault() != null)
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("Action Plan is associated to a trigger"));
                }

                // The delete is soft: the row stays, and setting DeletedOn (in UTC) makes
                // FilterSoftDeleted hide it from every query in this service.
                item.DeletedOn = DateTime.UtcNow;
                // The log entry joins the same context before SaveChanges, so the deletion and its
                // log are written by a single save.
                AdminLogFactory.ActionPlanActivity(ctx, ActivityType.Delete, session, item, null);
                ctx.SaveChanges();
                // The cache is cleared by the plan's own customer id and id, and only once the
                // soft delete is saved.
                linkingCacheClient.ActionPlans.ClearById(session, item.CustomerId, item.Id);
                return new GenericDeleteResponse
                {
                    Id = request.Id
                };
            }
        }

        [ServiceMethodDescription("Add a action plan")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [RequiresSysAdmin]
        public object Post(AddActionPlanRequest request)
        {
            IAdminSession session = AdminSession;

            // A PartitionId of 0 is rejected before any database work. Other fields are taken from
            // the request as given.
            if (request.PartitionId == 0)
            {
                return ReturnValidationError(Request, Response, request, new ValidationResult("Partition must be selected", new[] { "PartitionId" }));
            }

            using (var ctx = new MainDatabaseContext(session, -1))
            {

                // A new plan has no Contents yet; they arrive through the update endpoint, which
                // parses and encrypts them. The salt is drawn now, so a later update keeps it
                // instead of replacing a zero.
                var item = new ActionPlan
                {
                    CustomerId = session.CustomerId,
                    CreatedOn = DateTime.UtcNow,
                    Name = request.Name,
                    PlanType = request.PlanType,
                    Description = request.Description,
                    PartitionId = request.PartitionId,
                    HighSecurity = request.HighSecurity,
                    Salt = ProtectorWeb.Helpers.CyvonixSecurityProvider.GetSalt()
                };

                ctx.ActionPlans.Add(item);
                AdminLogFactory.ActionPlanActivity(ctx, ActivityType.Add, session, item, null);
                // The response reads item.Id only after SaveChanges, which is when Entity
                // Framework fills in a store-generated key.
                ctx.SaveChanges();
                return new GenericAddResponse
                {
                    Id = item.Id
                };
            }
        }

        [ServiceMethodDescription("Execute a system action plan")]
        [ServiceReturnType(typeof(ExecuteActionPlanResponse))]
        public object Post(ExecuteActionPlanRequest request)
        {
            var session = AdminSession;
            using (var ctx = new MainDatabaseContext(session, -1))
            {
                // Only the two execute permissions are passed here. A user whose partition grants
                // only Reporting_ActionPlans can list and find a plan but gets "No action plan
                // found" when executing it.
                var actionPlan =
                    ctx.ActionPlans
                       .FilterSoftDeleted()
                       .FilterByPartitionAccessWithFailover(session, Permissions.Execute_High_Security_ActionPlans,
                                                            Permissions.Execute_Normal_Security_ActionPlans)
                       .Where(a => a.Id == request.Id)
                       .BindCustomer(session.CustomerId)
                       .FirstOrDefault();

                if (actionPlan == null)
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("No action plan found or not access to execute specified action plan",
                                                                      new[] { "Id" }));
                }

                // This is a second check for non-admins on high-security plans: the partition with
                // the plan's PartitionId must list the permission's name. For example, a plan in
                // partition 3 is refused when partition 3 grants only
                // Execute_Normal_Security_ActionPlans.
                if (!session.IsSysAdmin &&
                    actionPlan.HighSecurity &&
                    !session.Partitions.Where(a => a.Id == actionPlan.PartitionId && a.Permissions.Contains(Permissions.Execute_High_Security_ActionPlans.ToString())).Any())
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("No access to execute specified action plan",
                                                                      new[] { "Id" }));
                }

                // The plan is triggered before the log entry is added, so if TriggerSystem throws,
                // no Execute log is saved. The request's LogLevel is passed through unchanged.
                linkingManager.TriggerSystem(session, actionPlan.Id, request.LogLevel);

                AdminLogFactory.ActionPlanActivity(ctx, ActivityType.Execute, session, actionPlan, null);
                ctx.SaveChanges();

                return new ExecuteActionPlanResponse();
            }
        }

        [ServiceMethodDescription("Update a action plan")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresSysAdmin]
        public object Put(UpdateActionPlanRequest request)
        {
            IAdminSession session = AdminSession;
            using (var ctx = new MainDatabaseContext(session, -1))
            {
                // First throws if the customer row is missing; its AKey is needed only when
                // Contents are re-encrypted below.
                var customer = ctx.Customers.Where(a => a.Id == session.CustomerId).First();
                var item =
                    ctx.ActionPlans
                       .FilterSoftDeleted()
                       .Where(a => a.Id == request.Id)
                       .BindCustomer(session.CustomerId)
                       .FirstOrDefault();

                if (item == null)
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("No Action Plan Found", new[] { "Id" }));
                }

                // Binding copies the requested properties onto the tracked entity, so any Contents
                // supplied are now plaintext on the entity until they are encrypted below.
                ModelBinder.Bind(item, request.Properties, ctx);

                // Contents are parsed and re-encrypted only when the request sets them. Updates to
                // other fields leave the stored ciphertext and salt untouched.
                if (request.Properties.FirstOrDefault(e => e.Name == "Contents") != null)
                {
                    try
                    {
                        // Parsing checks the plaintext plan before it is encrypted. On failure the
                        // method returns before SaveChanges, and disposing the context discards
                        // the bound changes.
                        var parser = new JsonActionPlanParser();
                        parser.Parse(item);
                    }
                    catch (Exception ex)
                    {
                        return ReturnValidationError(Request,
                                                     Response,
                                                     request,
                                                     new ValidationResult("Failed to Parse Action Plan.  " + ex.Message,
                                                                          new[] { "Contents" }));
                    }
                    // A zero salt is replaced before encrypting, because find skips decryption
                    // whenever Salt is 0 and would otherwise return ciphertext.
                    if (item.Salt == 0)
                    {
                        item.Salt = ProtectorWeb.Helpers.CyvonixSecurityProvider.GetSalt();
                    }
                    string tmpc = item.Contents;
                    // Contents are encoded as UTF-8 on the way in, so non-ASCII characters in a
                    // plan are kept.
                    item.Contents = RijndaelEncrypter.Encrypt(System.Text.Encoding.UTF8.GetBytes(tmpc), System.Text.Encoding.ASCII.GetString(customer.AKey), item.Salt.ToString());

                }

                // Changes are collected before SaveChanges, while the context still holds this
                // entity's unsaved modifications.
                AdminLogFactory.ActionPlanActivity(ctx, ActivityType.Modify, session, item, FindChanges<ActionPlan, int>(ctx, item.Id, a => a.Entity.Id));

                ctx.SaveChanges();
                // The session's customer id is used here; BindCustomer made it equal to the plan's
                // own CustomerId.
                linkingCacheClient.ActionPlans.ClearById(session, session.CustomerId, item.Id);
                return new GenericUpdateResponse
                {
                    Id = item.Id
                };
            }
        }

        [ServiceMethodDescription("Find a specific action trigger")]
        [ServiceReturnType(typeof(GenericFindResponse<ActionPlanTrigger>))]
        [RequiresSysAdmin]
        public object Get(FindTriggerRequest request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext ctx = new MainDatabaseContext(session, -1))
            {
                // Trigger lookups use the plain partition-access filter, without the permission
                // list that the plan queries pass.
                ActionPlanTrigger item =
                    ctx.ActionPlanTriggers.BindCustomer(session.CustomerId)
                       .FilterByPartitionAccess(session)
                       .Where(e => e.Id == request.Id)
                       .FirstOrDefault();

                if (item == null)
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("No Action Trigger Found", new[] { "Id" }));
                }

                // Only the time of day is meaningful for the response: a stored 08:30 comes back
                // as 08:30 on the current UTC date. No save follows, so the stored row keeps its
                // original value.
                if (item.StartTime != null)
                {
                    item.StartTime = DateTime.UtcNow.Date.Add(item.StartTime.Value.TimeOfDay);
                }

                if (item.EndTime != null)
                {
                    item.EndTime = DateTime.UtcNow.Date.Add(item.EndTime.Value.TimeOfDay);
                }

                return new GenericFindResponse<ActionPlanTrigger>(item);
            }
        }

        [ServiceMethodDescription("Delete a action trigger")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [RequiresSysAdmin]
        public object Delete(DeleteTriggerRequest request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext ctx = new MainDatabaseContext(session, -1))
            {
                ActionPlanTrigger item =
                    ctx.ActionPlanTriggers.BindCustomer(session.CustomerId)
                       .FilterByPartitionAccess(session)
                       .Where(e => e.Id == request.Id)
                       .FirstOrDefault();

                if (item == null)
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("No Action Trigger Found", new[] { "Id" }));
                }

                // Unlike plans, triggers are hard deleted: the row is marked Deleted and removed
                // by SaveChanges.
                ctx.Entry(item).State = EntityState.Deleted;

                AdminLogFactory.ActionPlanTriggerActivity(ctx, ActivityType.Delete, session, item, null);

                ctx.SaveChanges();
                // After the delete is saved, the cache for the trigger's type is cleared. A
                // trigger type with no case here clears nothing.
                switch (item.TriggerType)
                {
                    case TriggerType.Floor:
                        linkingCacheClient.Triggers.ClearAllFloor(session);
                        break;
                    case TriggerType.Door:
                        linkingCacheClient.Triggers.ClearAllDoor(session);
                        break;
                    case TriggerType.Input:
                        linkingCacheClient.Triggers.ClearAllInput(session);
                        break;
                    case TriggerType.Output:
                        linkingCacheClient.Triggers.ClearAllOutput(session);
                        break;

                    case TriggerType.Reader:
                        linkingCacheClient.Triggers.ClearAllReader(session);
                        break;
                    case TriggerType.Timer:
                        // A timer trigger is not cached. Its scheduled task is cancelled under the
                        // same "TenantId::Id" key that ScheduleTimer registers it with, so both
                        // must keep that format.
                        ITaskManager taskManager = IOC.R<ITaskManager>(true);
                        taskManager.Cancel(session.TenantId + "::" + item.Id);
                        break;
                    case TriggerType.UserDb:
                        linkingCacheClient.Triggers.ClearAllUserDb(session);
                        break;
                    case TriggerType.Panel:
                        linkingCacheClient.Triggers.ClearAllPanel(session);
                        break;
                    case TriggerType.Login:
                        linkingCacheClient.Triggers.ClearAllLogin(session);
                        break;
                }
                return new GenericDeleteResponse
                {
                    Id = request.Id
                };
            }
        }

        [ServiceMethodDescription("Add a action trigger")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [RequiresSysAdmin]
        public object Post(AddTriggerRequest request)
        {
            IAdminSession session = AdminSession;

            // NotSet is rejected first, because the cache and scheduling switch below has no case
            // for it.
            if (request.TriggerType == TriggerType.NotSet)
            {
                return ReturnValidationError(Request,
                                             Response,
                                             request,
                                             new ValidationResult("A Trigger Type must be selected",
                                                                  new[] { "TriggerType" }));
            }

            // An ActionPlanId of 0 is rejected. PartitionId and the other ids are stored as sent.
            if (request.ActionPlanId == 0)
            {
                return ReturnValidationError(Request,
                                             Response,
                                             request,
                                             new ValidationResult("A Action Plan must be selected",
                                                                  new[] { "ActionPlanId" }));
            }
            using (var ctx = new MainDatabaseContext(session, -1))
            {
                // StartTime and EndTime get an Unspecified kind, so they are stored without a UTC
                // or local label. Timer triggers keep no EndTime and get AllowedDrift 0. Other
                // types keep the requested drift, or 10 when none is sent: a Door trigger with no
                // drift stores 10, while a Timer sent drift 5 stores 0. Interval and TimeZone are
                // kept only for timers.
                var trigger = new ActionPlanTrigger
                {
                    TriggerType = request.TriggerType,
                    CustomerId = session.CustomerId,
                    PartitionId = request.PartitionId,
                    ActionPlanId = request.ActionPlanId,
                    SiteId = request.SiteId,
                    DeviceId = request.DeviceId,
                    UserId = request.UserId,
                    StartTime = request.StartTime == null ? (DateTime?)null : DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Unspecified),
                    EndTime = request.TriggerType == TriggerType.Timer ? (DateTime?)null : (request.EndTime == null ? (DateTime?)null : DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Unspecified)),
                    State = request.State,
                    AllowedDrift = (request.TriggerType == TriggerType.Timer ? 0 : (request.AllowedDrift ?? 10)),
                    Logging = request.Logging,
                    Days = request.Days,
                    Interval = (request.TriggerType == TriggerType.Timer) ? request.Interval : null,
                    TimeZone = (request.TriggerType == TriggerType.Timer) ? request.TimeZone : null
                };
                ctx.ActionPlanTriggers.Add(trigger);

                AdminLogFactory.ActionPlanTriggerActivity(ctx, ActivityType.Add, session, trigger, null);

                // Saving must come before the switch, because ScheduleTimer builds its task key
                // from trigger.Id, which is read after the save.
                ctx.SaveChanges();
                // After the save, the cache for the new trigger's type is cleared, or the timer is
                // scheduled.
                switch (trigger.TriggerType)
                {
                    case TriggerType.Floor:
                        linkingCacheClient.Triggers.ClearAllFloor(session);
                        break;
                    case TriggerType.Door:
                        linkingCacheClient.Triggers.ClearAllDoor(session);
                        break;
                    case TriggerType.Input:
                        linkingCacheClient.Triggers.ClearAllInput(session);
                        break;
                    case TriggerType.Output:
                        linkingCacheClient.Triggers.ClearAllOutput(session);
                        break;

                    case TriggerType.Reader:
                        linkingCacheClient.Triggers.ClearAllReader(session);
                        break;

                    case TriggerType.UserDb:
                        linkingCacheClient.Triggers.ClearAllUserDb(session);
                        break;
                    case TriggerType.Panel:
                        linkingCacheClient.Triggers.ClearAllPanel(session);
                        break;
                    case TriggerType.Login:
                        linkingCacheClient.Triggers.ClearAllLogin(session);
                        break;
                    case TriggerType.Timer:
                        // A timer without StartTime is saved but not scheduled, since
                        // ScheduleTimer reads StartTime.Value.
                        if (trigger.StartTime != null)
                        {
                            // The callback captures this request's session, so every later run
                            // executes under it.
                            ScheduleTimer(IOC.R<ITaskManager>(true),
                                          session,
                                          trigger,
                                          handle =>
                                          IOC.R<ILinkingManager>(true)
                                             .TriggerSystem(session,
                                                            trigger.ActionPlanId,
                                                            trigger.Logging));
                        }
                        break;
                }
                return new GenericAddResponse
                {
                    Id = trigger.Id
                };
            }
        }

        [ServiceMethodDescription("Update a action trigger")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresSysAdmin]
        public object Put(UpdateTriggerRequest request)
        {
            IAdminSession session = AdminSession;
            using (var ctx = new MainDatabaseContext(session, -1))
            {
                ActionPlanTrigger item =
                    ctx.ActionPlanTriggers.BindCustomer(session.CustomerId)
                       .FilterByPartitionAccess(session)
                       .Where(e => e.Id == request.Id)
                       .FirstOrDefault();

                if (item == null)
                {
                    return ReturnValidationError(Request,
                                                 Response,
                                                 request,
                                                 new ValidationResult("No Action Trigger Found", new[] { "Id" }));
                }

                // The type before binding is kept so that, if the update changes it, the caches or
                // tasks of both the old and the new type are refreshed.
                TriggerType tmp = item.TriggerType;

                ModelBinder.Bind(item, request.Properties, ctx);

                // The Unspecified kind is applied only to times the request actually set, matching
                // what the add endpoint stores.
                if (
                    request.Properties.Where(a => a.Name == "StartTime")
                           .Any())
                {
                    if (item.StartTime != null)
                    {
                        item.StartTime = DateTime.SpecifyKind(item.StartTime.Value, DateTimeKind.Unspecified);
                    }
                }

                if ( request.Properties.Where(a => a.Name == "EndTime")
                           .Any())
                {
                    if (item.EndTime != null)
                    {
                        item.EndTime = DateTime.SpecifyKind(item.EndTime.Value, DateTimeKind.Unspecified);
                    }
                }

                // Timers need a StartTime for ScheduleTimer. The check runs after binding and
                // before SaveChanges, so a rejected update is never stored.
                if (item.TriggerType == TriggerType.Timer)
                {
                    if (item.StartTime == null)
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult("Start time cannot be empty for timer triggers", new[] { "StartTime" }));
                    
                    }
                }

                // Changes are collected before SaveChanges, while the entity's modifications are
                // still pending.
                AdminLogFactory.ActionPlanTriggerActivity(ctx,
                                                          ActivityType.Modify,
                                                          session,
                                                          item,
                                                          FindChanges<ActionPlanTrigger, int>(ctx, item.Id, a => a.Entity.Id));

                ctx.SaveChanges();
                // The new type is always refreshed, and the old type is added when it differs. For
                // Door to Timer the list is [Timer, Door]: the door cache is cleared and the timer
                // is rescheduled. For Timer to Door it is [Door, Timer]: the Timer case only
                // cancels the task.
                List<TriggerType> tts = new List<TriggerType>();
                tts.Add(item.TriggerType);
                if (tmp != item.TriggerType)
                {
                    tts.Add(tmp);
                }
                foreach (var t in tts)
                {
                    switch (t)
                    {
                        case TriggerType.Floor:
                            linkingCacheClient.Triggers.ClearAllFloor(session);
                            break;
                        case TriggerType.Door:
                            linkingCacheClient.Triggers.ClearAllDoor(session);
                            break;
                        case TriggerType.Input:
                            linkingCacheClient.Triggers.ClearAllInput(session);
                            break;
                        case TriggerType.Output:
                            linkingCacheClient.Triggers.ClearAllOutput(session);
                            break;
                        case TriggerType.Reader:
                            linkingCacheClient.Triggers.ClearAllReader(session);
                            break;

                        case TriggerType.UserDb:
                            linkingCacheClient.Triggers.ClearAllUserDb(session);
                            break;
                        case TriggerType.Panel:
                            linkingCacheClient.Triggers.ClearAllPanel(session);
                            break;
                        case TriggerType.Login:
                            linkingCacheClient.Triggers.ClearAllLogin(session);
                            break;

                        case TriggerType.Timer:
                            // The old task is cancelled first, so rescheduling under the same key
                            // replaces it rather than running beside it.
                            ITaskManager taskManager = IOC.R<ITaskManager>(true);
                            taskManager.Cancel(session.TenantId + "::" + item.Id);

                            // A new task is scheduled only if the trigger is still a timer, is not
                            // disabled and has a start time. Otherwise the cancel above leaves it
                            // stopped.
                            if (item.TriggerType == TriggerType.Timer && !item.Disabled)
                            {
                                if (item.StartTime != null)
                                {

                                    // The callback captures this request's session and the item
                                    // object, and reads ActionPlanId and Logging from that object
                                    // each time the task fires.
                                    ScheduleTimer(IOC.R<ITaskManager>(true),
                                                  session,
                                                  item,
                                                  handle =>
                                                  IOC.R<ILinkingManager>(true)
                                                     .TriggerSystem(session,
                                                                    item.ActionPlanId,
                                                                    item.Logging));
                                }
                            }
                            break;
                    }
                }

                return new GenericUpdateResponse
                {
                    Id = item.Id
                };
            }
        }

        /// <summary>
        /// Schedules a timer trigger under "TenantId::TriggerId" in its time zone, days, start time
        /// and interval, as add, update and the program's start do. An Interval that is null or
        /// not positive becomes TimeSpan.Zero.
        /// </summary>
        internal static void ScheduleTimer(ITaskManager taskManager, ITenantConfig tenant, ActionPlanTrigger trigger, Action<ITaskManagerHandle> execFunction)
        {
            // The tenant argument supplies only TenantId, and the key it builds must match the
            // Cancel calls above. The time zone is looked up by its standard name, and Interval
            // counts minutes, e.g. 15 becomes a 15-minute TimeSpan. StartTime.Value throws on
            // null, which is why every caller checks it first.
            taskManager.Schedule(tenant.TenantId + "::" + trigger.Id,
                                 SystemTimeZoneHelper.FindTimeZoneByStandardName(trigger.TimeZone),
                                 trigger.Days,
                                 trigger.StartTime.Value,
                                 (trigger.Interval == null || trigger.Interval <= 0)
                                     ? TimeSpan.Zero
                                     : TimeSpan.FromMinutes(trigger.Interval.Value),
                                 TaskType.Linking,
                                 execFunction);
        }
    }
}
