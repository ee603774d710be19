/*
 * Turns hardware panel, door, reader, input, output, floor, login, user database and system events
 * into scheduled action plans, and starts and stops the scheduler that runs them. Each Trigger
 * method follows the same path: for most device events it first forwards the event to subscribers,
 * then asks the cached data manager for candidate triggers, filters each through a ShouldExecute
 * check, looks up the action plan by id, builds an ActionContext around a trigger-specific object
 * and hands it to Scheduler.ScheduleAction. The ShouldExecute checks share a drift test against
 * the event timestamp, a site test and TimeInRange, which applies the trigger's day-of-week mask
 * and time-of-day window in a given time zone. Start must be called before the scheduler runs, and
 * Stop cancels the token and stops the scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.Logging;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;

namespace ProtectorNet.Linking.Server
{
    /// <summary>
    /// Manages event-driven linking: the public Trigger methods are entry points that each resolve
    /// matching triggers and schedule their action plans, while Start and Stop control the shared
    /// scheduler's lifetime.
    /// </summary>
    public class LinkingManager : ILinkingManager, IAppComponent
    {
        /// <summary>
        /// Every matching trigger, from every entry point, is scheduled through this one scheduler,
        /// and Start and Stop start and stop it along with this manager.
        /// </summary>
        public IActionScheduler Scheduler { get; private set; }
        /// <summary>
        /// Set to true inside the task launched by Start, not before Start returns, and set back to
        /// false by Stop; Start throws when it is already true.
        /// </summary>
        public bool IsRunning { get; private set; }

        public string Description
        {
            get { return ProtectorNet.Resources.WardenResource.ComponentLinking; }
        }

        private readonly ILog log = LogManager.GetLogger(typeof(LinkingManager));

        /// <summary>
        /// Token passed to the task created by Start; Stop cancels it, and Start replaces it with a
        /// fresh source when the old one was already cancelled, so the manager can be restarted
        /// after a stop.
        /// </summary>
        private System.Threading.CancellationTokenSource cancelSource = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Source of candidate triggers for each event kind and of action plans looked up by id;
        /// every Trigger method reads both through this field.
        /// </summary>
        private ILinkingCachedDataManager cachedDataManager = IOC.R<ILinkingCachedDataManager>(true);
        /// <summary>
        /// Used by TriggerPanel to find the session's site and by the door, floor and reader paths
        /// to find the camera linked to a device.
        /// </summary>
        private IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>(true);
        /// <summary>
        /// Receives ActionPlanInvalid when an action plan lookup throws
        /// FailedToGetActionPlanException, so the failure is recorded against the tenant or
        /// session.
        /// </summary>
        private ProtectorNet.Linking.Logging.ILinkingLoggingManager loggingManager = IOC.R<ILinkingLoggingManager>(true);
        /// <summary>
        /// Gets a copy of each device event (input, output, door, floor, reader) before trigger
        /// matching, so subscribers see events even when no action plan matches.
        /// </summary>
        private ISubscribedTriggerManager subscribedTriggers = IOC.R<ISubscribedTriggerManager>(true);

        /// <summary>
        /// Holds the task returned by the most recent Start call.
        /// </summary>
        private System.Threading.Tasks.Task runningTask;

        /// <summary>
        /// The scheduler is supplied by the caller, while the other collaborators are set in the
        /// field initializers.
        /// </summary>
        public LinkingManager(IActionScheduler scheduler)
        {
            Scheduler = scheduler;
        }

        /// <summary>
        /// Called whenever a user is either, added, updated or deleted from the database.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="db"></param>
        /// <param name="partitionId"></param>
        /// <param name="user">updated user</param>
        /// <param name="triggerType"></param>
        /// <returns></returns>
        public async Task TriggerDbUser(IAdminSession session, MainDatabaseContext db, int partitionId, ProtectorNet.Db.User user, UserDbTriggers triggerType)
        {
            // A null user ends the call before any lookup, so no trigger fires and nothing is
            // logged.
            if (user == null)
                return;

            log.DebugFormat("Received Database User Trigger for user with id {0}", user.Id);

            // Candidate triggers come from the cache by session, partition and change type; each
            // one is still filtered below before its plan runs.
            var toExecute = await this.cachedDataManager.Triggers.UserDbAction(session, partitionId, triggerType);

            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());

            // Triggers are handled one at a time, and each scheduled plan is awaited before the
            // next trigger is examined.
            foreach (var trigger in toExecute)
            {
                // For user database changes the only condition is the trigger's day and time
                // window, judged in the server's local time zone.
                if (this.ShouldExecuteUserDbTrigger(session, db, partitionId, user, trigger))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        // A lookup that throws ends the whole method after logging, so triggers
                        // later in the list are not examined for this change.
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(session, trigger.ActionPlanId);
                    }
                    catch (FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        // The session is passed as the tenant for the invalid-plan record,
                        // together with the plan carried by the exception and the inner
                        // exception's message.
                        await loggingManager.ActionPlanInvalid(session, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        IActionContext context = null;
                        // The change type chooses which trigger object the context carries, so
                        // Added, Deleted and Updated produce different trigger data for the plan.
                        switch (triggerType)
                        {
                            case UserDbTriggers.Added:
                                context = new ActionContext(session, actionPlan, new AddDbUserTrigger(session, partitionId, user), actionPlan.InitialVariables);
                                break;
                            case UserDbTriggers.Deleted:
                                context = new ActionContext(session, actionPlan, new DeleteDbUserTrigger(session, partitionId, user), actionPlan.InitialVariables);
                                break;
                            case UserDbTriggers.Updated:
                                context = new ActionContext(session, actionPlan, new UpdateDbUserTrigger(session, partitionId, user), actionPlan.InitialVariables);
                                break;
                            // Any other value leaves the method at once, so remaining triggers in
                            // the list are also skipped.
                            default:
                                // error invalid trigger type
                                return;
                        }

                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        ((ActionContext)context).Logging = trigger.Logging;
                        // The context is created fresh for each trigger and carries the plan's
                        // initial variables and the trigger's log level into the scheduled run.
                        await this.Scheduler.ScheduleAction(session, actionPlan, context);
                    }
                    else
                    {
                        // A null plan only logs an error; processing continues with the next
                        // trigger.
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }

            return;
        }

        /// <summary>
        /// Runs one named action plan directly, with no trigger matching or time window check,
        /// using the log level supplied by the caller.
        /// </summary>
        public async Task TriggerSystem(IAdminSession session, int actionPlanId, LogLevel logLevel)
        {
            log.DebugFormat("Received system trigger for {0}", session.Tenant.Id);

            IExecutableActionPlan actionPlan = null;
            try
            {
                // A lookup exception logs, records the plan as invalid for the session and ends
                // the call without scheduling anything.
                actionPlan = await this.cachedDataManager.ActionPlans.FindById(session, actionPlanId);
            }
            catch (FailedToGetActionPlanException ex)
            {
                log.Error("Failed to get action plan", ex);
                await loggingManager.ActionPlanInvalid(session, ex.ActionPlan, ex.InnerException.Message);
                return;
            }

            if (actionPlan != null)
            {
                log.InfoFormat("Action Plan {0} found for system trigger. Executing", actionPlanId);
                // The system trigger records which administrator started the run and the UTC start
                // time, taken from the session when the context is built.
                IActionContext context = new ActionContext(session, actionPlan, new SystemTrigger()
                {
                    AdminFirstName = session.FirstName,
                    AdminLastName = session.LastName,
                    AdminId = session.AdministratorId,
                    StartedOn = DateTime.UtcNow
                }, actionPlan.InitialVariables);
                ((ActionContext)context).Logging = logLevel;
                // Scheduling is awaited, so the call returns only after the scheduler has accepted
                // the plan.
                await this.Scheduler.ScheduleAction(session, actionPlan, context);
            }
            else
            {
                log.ErrorFormat("Action Plan {0} not found for system trigger", actionPlanId);
            }

            return;
        }

        /// <summary>
        /// Run keyed by tenant configuration rather than by admin session, as the timer triggers
        /// scheduled at start do. The SystemTrigger carries no administrator details or start time.
        /// </summary>
        public async Task TriggerSystem(ITenantConfig tenantConfig, int actionPlanId, LogLevel logLevel)
        {
            // The tenant configuration takes the place of the admin session for logging, plan
            // lookup, the invalid-plan record and scheduling.
            log.DebugFormat("Received system trigger for {0}", tenantConfig.Tenant.Id);

            IExecutableActionPlan actionPlan = null;
            try
            {
                // A lookup exception ends the call after the plan is recorded as invalid against
                // the tenant configuration.
                actionPlan = await this.cachedDataManager.ActionPlans.FindById(tenantConfig, actionPlanId);
            }
            catch (FailedToGetActionPlanException ex)
            {
                log.Error("Failed to get action plan", ex);
                await loggingManager.ActionPlanInvalid(tenantConfig, ex.ActionPlan, ex.InnerException.Message);
                return;
            }

            if (actionPlan != null)
            {
                log.InfoFormat("Action Plan {0} found for system trigger. Executing", actionPlanId);
                // The trigger object is empty here, so plans run this way see no administrator and
                // no start time.
                IActionContext context = new ActionContext(tenantConfig, actionPlan, new SystemTrigger(), actionPlan.InitialVariables);
                ((ActionContext)context).Logging = logLevel;
                await this.Scheduler.ScheduleAction(tenantConfig, actionPlan, context);
            }
            else
            {
                log.ErrorFormat("Action Plan {0} not found for system trigger", actionPlanId);
            }

            return;
        }

        /// <summary>
        /// Handles an input state change from a panel; the status value is matched against each
        /// trigger's state bits.
        /// </summary>
        public async Task TriggerInput(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status)
        {
            // Only the tenant is null-tolerant in this log line; site, panel and device are
            // dereferenced directly.
            log.DebugFormat("Received input trigger For {0}:{1}:{2}:{3}:{4}", tenant?.TenantId, site.Id, panel.Id, device.Id, status);

            // Subscribers are notified before trigger matching, and this is awaited, so they
            // receive the event whether or not any plan runs.
            await subscribedTriggers.Send(tenant, panelEvent, session, site, panel, device, status);

            // Candidates are narrowed by partition of the site, site id, panel id, device id and
            // status before the per-trigger checks.
            var toExecute = await cachedDataManager.Triggers.InputAction(tenant, site.PartitionId, site.Id, panel.Id, device.Id, status);

            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());

            foreach (var trigger in toExecute)
            {
                // Passes when the common checks hold and every bit set in status is also set in
                // the trigger's state.
                if (this.ShouldExecuteInputTrigger(tenant, site, panel, device, status, trigger, panelEvent))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(tenant, trigger.ActionPlanId);
                    }
                    catch (FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        // A failure records the plan as invalid for the tenant and returns,
                        // skipping the rest of the candidate triggers.
                        await loggingManager.ActionPlanInvalid(tenant, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        // The device id is passed twice to the input trigger together with the
                        // device name and status, so the plan can tell which input fired and how.
                        IActionContext context = new ActionContext(tenant, actionPlan, new InputTrigger(session, device.Id, device.Id, device.Name, status), actionPlan.InitialVariables);
                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        ((ActionContext)context).Logging = trigger.Logging;
                        // Context logging level is taken from the trigger itself, not from the
                        // caller.
                        await this.Scheduler.ScheduleAction(tenant, actionPlan, context);
                    }
                    else
                    {
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }

            return;
        }


        /// <summary>
        /// Handles an output state change; the flow matches the input path except that the output
        /// candidate list and an output trigger object are used.
        /// </summary>
        public async Task TriggerOutput(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status)
        {
            log.DebugFormat("Received output trigger For {0}:{1}:{2}:{3}:{4}", tenant.TenantId, site.Id, panel.Id, device.Id, status);

            // Subscribers get the event first, even if none of the triggers below go on to match.
            await subscribedTriggers.Send(tenant, panelEvent, session, site, panel, device, status);

            // Output candidates are narrowed by the site's partition, site id, panel id, device id
            // and status.
            var toExecute = await this.cachedDataManager.Triggers.OutputAction(tenant, site.PartitionId, site.Id, panel.Id, device.Id, status);

            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());


            foreach (var trigger in toExecute)
            {
                // Applies the common checks and requires every bit in status to appear in the
                // trigger's state.
                if (this.ShouldExecuteOutputTrigger(tenant, site, panel, device, status, trigger, panelEvent))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(tenant, trigger.ActionPlanId);
                    }
                    catch (FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        await loggingManager.ActionPlanInvalid(tenant, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        // The output trigger carries the session, the device id twice, the device
                        // name and the status for the action plan to read.
                        IActionContext context = new ActionContext(tenant, actionPlan, new OutputTrigger(session, device.Id, device.Id, device.Name, status), actionPlan.InitialVariables);
                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        ((ActionContext)context).Logging = trigger.Logging;
                        await this.Scheduler.ScheduleAction(tenant, actionPlan, context);
                    }
                    else
                    {
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }
            return;
        }


        /// <summary>
        /// Handles a door event; unlike input and output, each matching trigger also looks up a
        /// camera tied to the door so the plan can receive camera details.
        /// </summary>
        public async Task TriggerDoor(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status)
        {
            log.DebugFormat("Received door trigger For {0}:{1}:{2}:{3}:{4}", tenant.TenantId, site.Id, panel.Id, device.Id, status);

            // Door events are forwarded to subscribers before any trigger matching takes place.
            await subscribedTriggers.Send(tenant, panelEvent, session, site, panel, device, status);

            var toExecute = await this.cachedDataManager.Triggers.DoorAction(tenant, site.PartitionId, site.Id, panel.Id, device.Id, status);
            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());

            foreach (var trigger in toExecute)
            {
                // The door check compares full int values rather than the low eight bits used by
                // the input and output checks.
                if (this.ShouldExecuteDoorTrigger(tenant, site, panel, device, status, trigger, panelEvent))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    // The camera lookup runs once per matching trigger, before the action plan is
                    // located, and is skipped entirely for triggers that fail the checks.
                    var cameras = await panelDataManager.HasCameraForDoor(session, device.Id);
                    DateTime integratorTime = DateTime.MinValue;
                    // When no camera is found the time stays at its minimum value, but it is never
                    // used because every camera field is then set to null.
                    if (cameras != null)
                    {
                        // The camera's stored standard time zone name is resolved so the current
                        // time can be expressed in the camera's local time.
                        TimeZoneInfo timeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameras.TimeZone);
                        // Converting from UTC to the camera's zone gives the camera's wall-clock
                        // time; for example a UTC time of 15:00 in a zone at UTC-5 becomes 10:00.
                        integratorTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, timeZoneInfo);
                    }

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(tenant, trigger.ActionPlanId);
                    }
                    catch(FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        await loggingManager.ActionPlanInvalid(tenant, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        // Camera id, type and time are all null together when there is no camera;
                        // otherwise the time is written as year-month-day, a T, then hours,
                        // minutes, seconds and milliseconds, with no zone offset.
                        IActionContext context = new ActionContext(tenant, actionPlan, new DoorTrigger(session, device.Id, device.Id, device.Name, status)
                        {
                            CameraDeviceId = cameras == null ? (int?)null : cameras.DeviceId,
                            CameraDeviceType = cameras == null ? null : cameras.DeviceType,
                            CameraTime = cameras == null ? null : integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff")
                        }                        
                        , actionPlan.InitialVariables);
                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        ((ActionContext)context).Logging = trigger.Logging;
                        // The trigger's own log level is set on the context before scheduling.
                        await this.Scheduler.ScheduleAction(tenant, actionPlan, context);
                    }
                    else
                    {
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }

            return;
        }

        /// <summary>
        /// Handles a panel-wide status change; trigger candidates, the site and all match values
        /// come from the panel session rather than separate site, panel and device arguments.
        /// </summary>
        public async Task TriggerPanel(IPanelSession session, PanelTriggers status, IPanelEvent panelEvent)
        {
            // The tenant id is logged only when the session has a tenant; the panel id and status
            // are always logged.
            log.DebugFormat("Received panel trigger For {0}:{1}:{2}", session.Tenant == null ? null : session.TenantId, session.PanelId, status);

            // Candidates are fetched by session and status, with no subscriber notification on
            // this path.
            var toExecuteTask = await this.cachedDataManager.Triggers.PanelAction(session, status);

            IEnumerable<ActionPlanTrigger> toExecute = toExecuteTask;

            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());

            // The site is looked up once for all triggers; its time zone is used for the day and
            // time window check.
            var siteTask = await panelDataManager.FindSite(session, session.SiteId);
            var site = siteTask;

            foreach (var trigger in toExecute)
            {
                // Applies drift, time window, state bits, partition, site and panel tests, all
                // against values taken from the session.
                if (this.ShouldExecutePanelTrigger(session, status, site, trigger, panelEvent))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(session, trigger.ActionPlanId);
                    }
                    catch (FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        await loggingManager.ActionPlanInvalid(session, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        // The panel trigger carries only the session and status.
                        IActionContext context = new ActionContext(session, actionPlan, new PanelTrigger(session, status), actionPlan.InitialVariables);
                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        ((ActionContext)context).Logging = trigger.Logging;
                        await this.Scheduler.ScheduleAction(session, actionPlan, context);
                    }
                    else
                    {
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }

            return;
        }

        /// <summary>
        /// Handles a floor event; it follows the door path, including the per-trigger camera
        /// lookup, but uses floor candidates, a floor camera lookup and a floor trigger object.
        /// </summary>
        public async Task TriggerFloor(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status)
        {
            log.DebugFormat("Received Floor Trigger For {0}:{1}:{2}:{3}:{4}", tenant.TenantId, site.Id, panel.Id, device.Id, status);

            // Subscribers receive the floor event before trigger matching.
            await subscribedTriggers.Send(tenant, panelEvent, session, site, panel, device, status);

            var toExecute = await this.cachedDataManager.Triggers.FloorAction(tenant, site.PartitionId, site.Id, panel.Id, device.Id, status);
            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());

            foreach (var trigger in toExecute)
            {
                if (this.ShouldExecuteFloorTrigger(tenant, site, panel, device, status, trigger, panelEvent))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    // The floor camera is looked up by the device id for each trigger that passed
                    // the checks.
                    var cameras = await panelDataManager.HasCameraForFloor(session, device.Id);
                    DateTime integratorTime = DateTime.MinValue;
                    if (cameras != null)
                    {
                        // The camera's zone is used only for the CameraTime text; the trigger's
                        // time window is checked separately in the site's zone.
                        TimeZoneInfo timeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameras.TimeZone);
                        integratorTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, timeZoneInfo);
                    }

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(tenant, trigger.ActionPlanId);
                    }
                    catch (FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        await loggingManager.ActionPlanInvalid(tenant, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        // When a camera exists its id, type and local time are set on the floor
                        // trigger; otherwise all three stay null.
                        IActionContext context = new ActionContext(tenant, actionPlan, new FloorTrigger(session, device.Id, device.Id, device.Name, status)                        
                        {
                            CameraDeviceId = cameras == null ? (int?)null : cameras.DeviceId,
                            CameraDeviceType = cameras == null ? null : cameras.DeviceType,
                            CameraTime = cameras == null ? null : integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff")
                        }
                        
                        , actionPlan.InitialVariables);
                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        ((ActionContext)context).Logging = trigger.Logging;
                        await this.Scheduler.ScheduleAction(tenant, actionPlan, context);
                    }
                    else
                    {
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }

            return;
        }


        /// <summary>
        /// Handles a reader event for an elevator reader; the elevator, and the optional user and
        /// card, go both to subscribers and to the reader trigger object.
        /// </summary>
        public async Task TriggerReader(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User user = null, Card card = null)
        {
            log.DebugFormat("Received reader trigger For {0}:{1}:{2}:{3}:{4}", tenant.TenantId, site.Id, panel.Id, device.Id, status);

            // This overload passes the elevator to subscribers, where the other overload passes a
            // door.
            await subscribedTriggers.Send(tenant, panelEvent, session, site, panel, elevator, device, status, user, card);

            // Reader candidates are narrowed by partition, site, panel, device and status; user
            // matching happens afterwards in the reader check.
            var toExecute = await this.cachedDataManager.Triggers.ReaderAction(tenant, site.PartitionId, site.Id, panel.Id, device.Id, status);
            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());

            foreach (var trigger in toExecute)
            {
                // The user and card are passed so a trigger limited to one user can be rejected
                // when a different user presented the card.
                if (this.ShouldExecuteReaderTrigger(tenant, site, panel, device, status, user, card, trigger, panelEvent))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    // Each matching trigger looks up the camera linked to the reader by its device
                    // id.
                    var cameras = await panelDataManager.HasCameraForReader(session, device.Id);
                    DateTime integratorTime = DateTime.MinValue;
                    if (cameras != null)
                    {                        
                        TimeZoneInfo timeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameras.TimeZone);
                        integratorTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, timeZoneInfo);
                    }

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(tenant, trigger.ActionPlanId);
                    }
                    catch (FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        await loggingManager.ActionPlanInvalid(tenant, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        // The reader trigger carries the elevator, user and card along with the
                        // camera fields, so the plan can act on who used which reader.
                        IActionContext context = new ActionContext(tenant, actionPlan, new ReaderTrigger(session, device.Id, device.Id, device.Name, status, elevator, user, card)
                        {
                            CameraDeviceId = cameras == null ? ( int? ) null : cameras.DeviceId,
                            CameraDeviceType = cameras == null ? null : cameras.DeviceType,
                            CameraTime = cameras == null ? null : integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff")
                        }
                        
                        
                        , actionPlan.InitialVariables);
                        ((ActionContext)context).Logging = trigger.Logging;
                        await this.Scheduler.ScheduleAction(tenant, actionPlan, context);
                    }
                    else
                    {
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }

            return;
        }

        /// <summary>
        /// Door reader overload: identical flow to the elevator overload, but the door is passed to
        /// subscribers and to the reader trigger.
        /// </summary>
        public async Task TriggerReader(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Door door, IActor device, ReaderTriggers status, User user = null, Card card = null)
        {
            log.DebugFormat("Received reader trigger For {0}:{1}:{2}:{3}:{4}", tenant.TenantId, site.Id, panel.Id, device.Id, status);

            // The door takes the elevator's place in the subscriber call.
            await subscribedTriggers.Send(tenant, panelEvent, session, site, panel, door, device, status, user, card);

            var toExecute = await this.cachedDataManager.Triggers.ReaderAction(tenant, site.PartitionId, site.Id, panel.Id, device.Id, status);
            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());

            foreach (var trigger in toExecute)
            {
                // The same reader check as the elevator overload, including the optional user
                // match.
                if (this.ShouldExecuteReaderTrigger(tenant, site, panel, device, status, user, card, trigger, panelEvent))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    var cameras = await panelDataManager.HasCameraForReader(session, device.Id);
                    DateTime integratorTime = DateTime.MinValue;
                    if (cameras != null)
                    {
                        TimeZoneInfo timeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameras.TimeZone);
                        integratorTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, timeZoneInfo);
                    }

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(tenant, trigger.ActionPlanId);
                    }
                    catch (FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        await loggingManager.ActionPlanInvalid(tenant, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        // The reader trigger is built with the door instead of an elevator, plus
                        // the optional user and card and the camera fields.
                        IActionContext context = new ActionContext(tenant, actionPlan, new ReaderTrigger(session, device.Id, device.Id, device.Name, status, door, user, card)
                        {
                            CameraDeviceId = cameras == null ? (int?)null : cameras.DeviceId,
                            CameraDeviceType = cameras == null ? null : cameras.DeviceType,
                            CameraTime = cameras == null ? null : integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff")
                        }

                        
                        , actionPlan.InitialVariables);
                        ((ActionContext)context).Logging = trigger.Logging;
                        await this.Scheduler.ScheduleAction(tenant, actionPlan, context);
                    }
                    else
                    {
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }

            return;
        }

        /// <summary>
        /// Handles an administrator login event; no site or panel is involved, so checks use the
        /// server's local time zone.
        /// </summary>
        public async Task TriggerLogin(ITenantConfig tenant, Administrator administrator, LoginTriggers status)
        {
            // Only the administrator's names and not the tenant appear in this log line.
            log.DebugFormat("Received login trigger For {0} {1}", administrator.FirstName, administrator.LastName);

            // Candidates are found by tenant, administrator and login status.
            var toExecute = await this.cachedDataManager.Triggers.LoginAction(tenant, administrator, status);

            log.DebugFormat("Found {0} possible triggers pending verification", toExecute.Count());

            foreach (var trigger in toExecute)
            {
                // Requires the trigger's day and time window in local time and every status bit to
                // be set in the trigger's state.
                if (this.ShouldExecuteLoginTrigger(tenant, administrator, trigger, status))
                {
                    log.DebugFormat("Trigger {0} conditions met. Locating action plan", trigger.Id);

                    IExecutableActionPlan actionPlan = null;
                    try
                    {
                        actionPlan = await this.cachedDataManager.ActionPlans.FindById(tenant, trigger.ActionPlanId);
                    }
                    catch (FailedToGetActionPlanException ex)
                    {
                        log.Error("Failed to get action plan", ex);
                        await loggingManager.ActionPlanInvalid(tenant, ex.ActionPlan, ex.InnerException.Message);
                        return;
                    }

                    if (actionPlan != null)
                    {
                        // The login trigger carries the status and the administrator so the plan
                        // can see who logged in.
                        IActionContext context = new ActionContext(tenant, actionPlan, new LoginTrigger(status, administrator), actionPlan.InitialVariables);
                        log.InfoFormat("Action Plan {0} found for trigger {1}. Executing", trigger.ActionPlanId, trigger.Id);
                        ((ActionContext)context).Logging = trigger.Logging;
                        await this.Scheduler.ScheduleAction(tenant, actionPlan, context);
                    }
                    else
                    {
                        log.ErrorFormat("Action Plan {0} not found For trigger {1}", trigger.ActionPlanId, trigger.Id);
                    }
                }
                else
                {
                    log.DebugFormat("Trigger {0} will not be executed. Conditions not met", trigger.Id);
                }
            }

            return;
        }


        /// <summary>
        /// Launches a task that marks the manager running and starts the scheduler; the returned
        /// task finishes once Scheduler.Start returns.
        /// </summary>
        public Task Start()
        {
            // A second Start while IsRunning is true throws rather than starting the scheduler
            // again.
            if (this.IsRunning)
            {
                throw new InvalidOperationException("LinkingManager Already Running");
            }

            // After Stop the old source stays cancelled, and a task started with a cancelled token
            // does not run, so a new source is needed before restarting.
            if (this.cancelSource.IsCancellationRequested)
                this.cancelSource = new System.Threading.CancellationTokenSource();
            // The task is bound to the current token, so cancelling before it begins prevents the
            // scheduler from being started.
            this.runningTask = System.Threading.Tasks.Task.Factory.StartNew(
                        (i) =>
                        {
                            // The flag is set inside the task body, so IsRunning can still read
                            // false for a moment after Start returns.
                            this.IsRunning = true;
                            this.Scheduler.Start();
                        },
                            TaskCreationOptions.LongRunning,
                            this.cancelSource.Token);

            // Callers can await this task to know the scheduler's Start call has returned.
            return runningTask;
        }

        /// <summary>
        /// Stops the scheduler and clears the running flag; the returned task is already complete.
        /// </summary>
        public Task Stop()
        {
            // Cancelling first prevents a Start task that has not begun yet from starting the
            // scheduler after it is stopped here.
            this.cancelSource.Cancel();
            // The scheduler is stopped directly on the caller's thread, not through the task
            // created by Start.
            this.Scheduler.Stop();
            this.IsRunning = false;
            // Returns an already completed task; the false value carries no meaning for callers.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Determine if a reader can trigger an actionplan
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="site"></param>
        /// <param name="panel"></param>
        /// <param name="device"></param>
        /// <param name="status"></param>
        /// <param name="user"></param>
        /// <param name="card"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        private bool ShouldExecuteReaderTrigger(ITenantConfig tenant, Site site, HardwarePanel panel, IActor device, ReaderTriggers status, User user, Card card, ActionPlanTrigger trigger, IPanelEvent panelEvent)
        {
            // The status must be a subset of the trigger's state bits; for example state 0b0110
            // accepts status 0b0100 but rejects 0b0001. Only the low eight bits of each value are
            // compared.
            if (this.ExecuteCommonChecks(tenant, site, panel, device, trigger, panelEvent)
                && ((byte)status & (byte)trigger.State) == (byte)status) // reader triggered
            {
                // The user test applies only when the trigger names a user and the event has one;
                // a trigger naming a user still passes when the event carries no user.
                if (trigger.UserId.HasValue && user != null) // check user pick
                {
                    if (trigger.UserId != user.Id) // check user id
                        return false;
                    return trigger.UserId.HasValue; // specific user event
                }
                // Reached when the trigger names no user, or no user came with the event; either
                // way any reader event that passed the checks runs the plan.
                return true; // any reader event               
            }

            return false;
        }

        /// <summary>
        /// Determine if an input can trigger an actionplan
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="site"></param>
        /// <param name="panel"></param>
        /// <param name="device"></param>
        /// <param name="status"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        private bool ShouldExecuteInputTrigger(ITenantConfig tenant, Site site, HardwarePanel panel, IActor device, InputTriggers status, ActionPlanTrigger trigger, IPanelEvent panelEvent)
        {
            // Inputs need the common checks plus a subset match of the low eight bits of status
            // against the trigger state.
            if (this.ExecuteCommonChecks(tenant, site, panel, device, trigger, panelEvent)
                && ((byte)status & (byte)trigger.State) == (byte)status) // input triggered
            {                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if a floor can trigger an actionplan
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="site"></param>
        /// <param name="panel"></param>
        /// <param name="device"></param>
        /// <param name="status"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        private bool ShouldExecuteFloorTrigger(ITenantConfig tenant, Site site, HardwarePanel panel, IActor device, FloorTriggers status, ActionPlanTrigger trigger, IPanelEvent panelEvent)
        {
            // Floors use the same common checks and low-byte subset match as inputs.
            if (this.ExecuteCommonChecks(tenant, site, panel, device, trigger, panelEvent)
                && ((byte)status & (byte)trigger.State) == (byte)status) // floor triggered
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if a door can trigger an actionplan
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="site"></param>
        /// <param name="panel"></param>
        /// <param name="device"></param>
        /// <param name="status"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        private bool ShouldExecuteDoorTrigger(ITenantConfig tenant, Site site, HardwarePanel panel, IActor device, DoorTriggers status, ActionPlanTrigger trigger, IPanelEvent panelEvent)
        {
            // Doors compare the full int state, so door status bits above the lowest byte still
            // take part in the match.
            if (this.ExecuteCommonChecks(tenant, site, panel, device, trigger, panelEvent)
                && ((int)status & trigger.State) == (int)status) // door triggered
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if a user trigger can execute
        /// </summary>        
        /// <param name="tenant"></param>
        /// <param name="db"></param>
        /// <param name="partitionId"></param>
        /// <param name="user"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        private bool ShouldExecuteUserDbTrigger(ITenantConfig tenant, MainDatabaseContext db, int partitionId, User user, ActionPlanTrigger trigger)
        {
            // Only the day and time window in the server's local zone decides a user database
            // trigger; the partition, user and database arguments are not consulted here.
            if (TimeInRange(TimeZoneInfo.Local, trigger))
                return true;

            return false;
        }

        /// <summary>
        /// Determine if an output can trigger an actionplan
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="site"></param>
        /// <param name="panel"></param>
        /// <param name="device"></param>
        /// <param name="status"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        private bool ShouldExecuteOutputTrigger(ITenantConfig tenant, Site site, HardwarePanel panel, IActor device, OutputTriggers status, ActionPlanTrigger trigger, IPanelEvent panelEvent)
        {
            // Outputs need the common checks and a subset match of the low eight bits of status
            // against the trigger state.
            if (this.ExecuteCommonChecks(tenant, site, panel, device, trigger, panelEvent)
                && ((byte)status & (byte)trigger.State) == (byte)status) // output triggered
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///  Determine if a login trigger can execute
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="admin"></param>
        /// <param name="trigger"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        private bool ShouldExecuteLoginTrigger(ITenantConfig tenant, Administrator admin, ActionPlanTrigger trigger, LoginTriggers status)
        {
            // Login triggers require the local-time window and a subset match of the low eight
            // bits of the login status against the trigger state.
            if (TimeInRange(TimeZoneInfo.Local, trigger) && ((byte)status & (byte)trigger.State) == (byte)status)
                return true;

            return false;
        }

        /// <summary>
        /// Determne if a system status can trigger an actionplan
        /// </summary>
        /// <param name="session"></param>
        /// <param name="state"></param>
        /// <param name="site"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        private bool ShouldExecutePanelTrigger(IPanelSession session, PanelTriggers state, Site site, ActionPlanTrigger trigger, IPanelEvent panelEvent)
        {            
            // The drift test runs only when the trigger allows drift and an event is supplied;
            // with zero drift or no event any event time is accepted.
            if (trigger.AllowedDrift != 0 && panelEvent != null)
            {
                // For a drift of 30 seconds and an event at 12:00:00 UTC, the current UTC time
                // must fall between 11:59:30 and 12:00:30 inclusive.
                DateTimeOffset driftBefore = panelEvent.EventDate.ToUniversalTime().AddSeconds(trigger.AllowedDrift * -1);
                DateTimeOffset driftAfter = panelEvent.EventDate.ToUniversalTime().AddSeconds(trigger.AllowedDrift);
                DateTime now = DateTime.UtcNow;
                if (now < driftBefore || now > driftAfter)
                {                    
                    return false;
                }
            }

            // The window uses the site's zone, state bits are compared as full ints, and
            // partition, site and panel come from the session; a null trigger site or device
            // matches any.
            if (TimeInRange(site.TimeZone, trigger)
                && ((int)state & trigger.State) == (int)state // status matches state of the trigger
                && trigger.PartitionId == session.PartitionId // trigger in same partition
                && (trigger.SiteId == null || trigger.SiteId == session.SiteId) // the trigger site matches the device site or not siet specific                
                && (trigger.DeviceId == null || trigger.DeviceId == session.PanelId) // if specific panel then check id, other wise any panel                
            )
                return true;

            return false;
        }

        /// <summary>
        /// Shared gate for device triggers: it rejects disabled triggers, events outside the
        /// allowed drift, times outside the window and triggers bound to another site.
        /// </summary>
        private bool ExecuteCommonChecks(ITenantConfig tenant, Site site, HardwarePanel panel, IActor device, ActionPlanTrigger trigger, IPanelEvent panelEvent)
        {
            // Disabled triggers stop here before any time calculation.
            if (trigger.Disabled) // trigger must not be disabled
                return false;            

            // A non-zero drift with an event present bounds how far the current UTC time may be
            // from the event's time, in seconds, in either direction.
            if (trigger.AllowedDrift != 0 && panelEvent != null)
            {
                DateTimeOffset driftBefore = panelEvent.EventDate.ToUniversalTime().AddSeconds(trigger.AllowedDrift * -1);
                DateTimeOffset driftAfter = panelEvent.EventDate.ToUniversalTime().AddSeconds(trigger.AllowedDrift);
                DateTime now = DateTime.UtcNow;
                if (now < driftBefore || now > driftAfter)
                {                    
                    return false;
                }                
            }

            // The window is judged in the device site's time zone, and a trigger with no site
            // matches every site.
            if (TimeInRange(site.TimeZone, trigger)                
                && (trigger.SiteId == null || trigger.SiteId == site.Id) // trigger site must match device site or currently being set to any site                              
                )
                return true;

            return false;
        }

        /// <summary>
        /// Resolves a zone from its stored standard name and applies the same day and time window
        /// test as the overload taking a zone.
        /// </summary>
        private bool TimeInRange(string origTz, ActionPlanTrigger trigger)
        {
            
            // The name is resolved on every call; the result is passed straight to the window
            // test.
            return TimeInRange(SystemTimeZoneHelper.FindTimeZoneByStandardName(origTz), trigger);
        }

        /// <summary>
        /// Accepts when today's weekday in the given zone is selected in the trigger's day mask and
        /// the current time of day lies strictly inside the optional start and end window.
        /// </summary>
        private bool TimeInRange(TimeZoneInfo origTz, ActionPlanTrigger trigger)
        {
            DateTime? start = null;
            DateTime? end = null;

            // This is the current time in the given zone, not UTC. Day and
            // time-of-day checks below use it.
            DateTime nowInZone = TimeZoneInfo.ConvertTime(DateTime.UtcNow, origTz);

            // The weekday comes from the zone's local time, so near midnight UTC a trigger can
            // fall on a different day than UTC would give.
            switch (nowInZone.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    if ((trigger.Days & DayOfWeekMultiSelection.Sunday) != DayOfWeekMultiSelection.Sunday)
                        return false;
                    break;

                case DayOfWeek.Monday:
                    if ((trigger.Days & DayOfWeekMultiSelection.Monday) != DayOfWeekMultiSelection.Monday)
                        return false;
                    break;

                case DayOfWeek.Tuesday:
                    if ((trigger.Days & DayOfWeekMultiSelection.Tuesday) != DayOfWeekMultiSelection.Tuesday)
                        return false;
                    break;

                case DayOfWeek.Wednesday:
                    if ((trigger.Days & DayOfWeekMultiSelection.Wednesday) != DayOfWeekMultiSelection.Wednesday)
                        return false;
                    break;

                case DayOfWeek.Thursday:
                    if ((trigger.Days & DayOfWeekMultiSelection.Thursday) != DayOfWeekMultiSelection.Thursday)
                        return false;
                    break;

                case DayOfWeek.Friday:
                    if ((trigger.Days & DayOfWeekMultiSelection.Friday) != DayOfWeekMultiSelection.Friday)
                        return false;
                    break;

                case DayOfWeek.Saturday:
                    if ((trigger.Days & DayOfWeekMultiSelection.Saturday) != DayOfWeekMultiSelection.Saturday)
                        return false;
                    break;
            }

            // The stored start time of day is placed on today's UTC date, treated as UTC and
            // converted into the zone; for example 14:00 in a zone at UTC-5 becomes 09:00. Only
            // the time of day is compared afterwards.
            start = trigger.StartTime == null ? (DateTime?)null : TimeZoneInfo.ConvertTime(DateTime.UtcNow.Date.Add(trigger.StartTime.Value.TimeOfDay), origTz);
            // The end time is converted the same way; a null start or end leaves that side of the
            // window open.
            end = trigger.EndTime == null ? (DateTime?)null : TimeZoneInfo.ConvertTime(DateTime.UtcNow.Date.Add(trigger.EndTime.Value.TimeOfDay), origTz);

            // An end earlier than the start marks a window that crosses midnight. Here a time
            // after the start or before the end is accepted.
            if (end != null && start != null && end.Value.TimeOfDay < start.Value.TimeOfDay)
            {
                return start.Value.TimeOfDay < nowInZone.TimeOfDay || end.Value.TimeOfDay > nowInZone.TimeOfDay;
            }

            // The start bound is exclusive: with a start of 09:00, a current time of exactly 09:00
            // is rejected and 09:01 is accepted.
            if (!(start == null || start.Value.TimeOfDay < nowInZone.TimeOfDay))
                return false;

            // The end bound is exclusive too, so with 09:00 to 17:00 only times strictly between
            // them pass, and a start equal to the end accepts no time.
            if (!(end == null || end.Value.TimeOfDay > nowInZone.TimeOfDay))
                return false;
            return true;
        }
    }
}
