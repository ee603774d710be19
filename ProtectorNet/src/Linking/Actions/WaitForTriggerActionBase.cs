/*
 * Shared logic for actions that pause a linking flow until a matching device trigger arrives, or
 * until a time limit passes. When the action runs, each derived class supplies its TriggerType and
 * a per-context filter. The execution function hands that filter and the WaitFor limit to the
 * subscribed trigger manager and turns the outcome into an ActionResult. ExecuteCommonChecks holds
 * the checks every filter shares: event-time drift, partition, site and device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;
using ProtectorNet.Db;
using ProtectorNet.Resources;

namespace ProtectorNet.Linking.Actions
{
    public abstract class WaitForTriggerActionBase : ActionBase, IAction
    {
        public const int Wait_For_Default_Value = 5000;
        public const int Allowed_Drift_Default_Value = 10000;

        public abstract TriggerType TriggerType { get; }

        protected abstract Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(
            IActionContext context);

        public override ActionExpense Expense
        {
            get { return ActionExpense.LongRunning; }
        }

        public override bool SupportsFail
        {
            get { return true; }
        }

        /// <summary>
        /// The action reports no generic timeout support. The wait is instead bounded by its own
        /// WaitFor parameter, which is passed to Listen.
        /// </summary>
        public override bool SupportsTimeout
        {
            get { return false; }
        }

        /// <summary>
        /// A value of 0 means any site, because ExecuteCommonChecks skips the site comparison in
        /// that case.
        /// </summary>
        [UIHints("foreignkey", "any")]
        [SupportsBinding]
        [ParameterPriority(2, false)]
        [ActionDescription("WaitForTrigger_SiteId_Name", "WaitForTrigger_SiteId_Description", false)]
        public PrimitiveActionVariable<int> SiteId { get; set; }

        [Required]
        [SupportsBinding]
        [UIHints("mseconds")]
        [DefaultValue(Allowed_Drift_Default_Value)]
        [ParameterPriority(99, false)]
        [ActionDescription("WaitForTrigger_AllowedDrift_Name", "WaitForTrigger_AllowedDrift_Description", false)]
        public PrimitiveActionVariable<int> AllowedDrift { get; set; }

        /// <summary>
        /// The Range attribute requires a value of at least 1. The default of 5000 is in
        /// milliseconds, as the mseconds hint shows.
        /// </summary>
        [Required]
        [SupportsBinding]
        [Range(1, int.MaxValue)]
        [UIHints("mseconds")]
        [DefaultValue(Wait_For_Default_Value)]
        [ParameterPriority(98, false)]
        [ActionDescription("WaitForTrigger_WaitFor_Name", "WaitForTrigger_WaitFor_Description", false)]
        public PrimitiveActionVariable<int> WaitFor { get; set; }

        public WaitForTriggerActionBase(Dictionary<string, object> parameters)
            : base(parameters)
        {
            SiteId = new PrimitiveActionVariable<int>(0);
            AllowedDrift = new PrimitiveActionVariable<int>(Allowed_Drift_Default_Value);
            WaitFor = new PrimitiveActionVariable<int>(Wait_For_Default_Value);
        }

        /// <summary>
        /// The filter is built from the context at execution time, so bound parameters are resolved
        /// for this run. Listen receives the tenant, the filter and the wait time. Its result is
        /// treated as no trigger when it is null.
        /// </summary>
        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
                   {
                       ValidateParameters(context, true);

                       int waitFor = WaitFor.GetValue(context);

                       var triggerEvent =
                           await
                               IOC.R<ISubscribedTriggerManager>(true)
                                   .Listen(context.Tenant, FilterFunction(context), waitFor);

                       DeviceTriggerBase result = triggerEvent;

                       // The trigger that arrived becomes the action's Result, so later steps can
                       // read it.
                       if (result != null)
                           return ActionResult.Success((IActionResult) result);

                       var errorResult =
                           ActionResult.Error(
                               new Exception(LinkingResources.WaitForTrigger_ErrorNoTriggerReceived));
                       // A missing trigger is reported as an error, but it is marked silent so
                       // callers can treat it as an expected outcome.
                       errorResult.ErrorIsSilent = true;
                       return errorResult;
                   };
        }

        protected bool ExecuteCommonChecks(IPanelSession session, IPanelEvent panelEvent,
            DeviceTriggerBase target, int partitionId, int siteId,
            int deviceId, int allowedDrift)
        {
            // A drift of 0 turns off the time check. Otherwise the current UTC time must fall
            // within drift milliseconds either side of the event time. For example, with a drift
            // of 10000 and an event at 12:00:00, a check at 12:00:08 passes and one at 12:00:12
            // fails.
            if (allowedDrift != 0)
            {
                var expectedDate =
                    panelEvent.EventDate.ToUniversalTime().AddMilliseconds(allowedDrift*-1);
                var maxAllowedExpected =
                    panelEvent.EventDate.ToUniversalTime().AddMilliseconds(allowedDrift);
                var utcNow = DateTime.UtcNow;

                if (utcNow < expectedDate || utcNow > maxAllowedExpected)
                    return false;
            }

            // The partition must match exactly. The site and device ids each act as wildcards when
            // they are 0; otherwise the session's site and the target's device must equal them.
            if (session.PartitionId == partitionId)
            {
                if (siteId == 0 || session.SiteId == siteId)
                {
                    if (deviceId == 0 || target.DeviceId == deviceId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
