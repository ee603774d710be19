/*
 * Waits for an input trigger that matches the configured input and state flags. It relies on
 * WaitForTriggerActionBase to listen for triggers and to run the partition, site, device and drift
 * checks. Only InputTrigger targets can pass the filter.
 */
using System;
using System.Collections.Generic;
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
    [ActionCategory("Category_Triggers", false)]
    [ActionDescription("WaitForInput_Name", "WaitForInput_Description", false)]
    public class WaitForInputAction : WaitForTriggerActionBase, IAction
    {
        [Required]
        [SupportsBinding]
        [UIHints("flag")]
        [ParameterPriority(6)]
        [ActionDescription("WaitForInput_State_Name", "WaitForInput_State_Description", false)]
        public PrimitiveActionVariable<InputTriggers> State { get; set; }

        /// <summary>
        /// Because the value is optional, 0 stands for any input. ExecuteCommonChecks skips the
        /// device comparison for that value.
        /// </summary>
        [SupportsBinding]
        [UIHints("foreignkey", "any")]
        [ParameterPriority(5)]
        [ActionDescription("WaitForInput_InputId_Name", "WaitForInput_InputId_Description", false)]
        public PrimitiveActionVariable<int> InputId { get; set; }

        public override TriggerType TriggerType
        {
            get { return TriggerType.Input; }
        }

        public WaitForInputAction(Dictionary<string, object> parameters)
            : base(parameters)
        {
            State = new PrimitiveActionVariable<InputTriggers>(InputTriggers.Undefined);
            InputId = new PrimitiveActionVariable<int>(0);
            // The defaults are set before this call, so parameter values it assigns are not
            // replaced by them afterwards.
            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(
            IActionContext context)
        {
            return (session, panelEvent, target) =>
                   {
                       if (!(target is InputTrigger))
                           return Task.FromResult(false);

                       int evenPartitionId = context.PartitionId;
                       int eventSiteId = SiteId.GetValue(context);
                       int eventInputId = InputId.GetValue(context);

                       int allowedDrift = AllowedDrift.GetValue(context);

                       // The trigger's type must be a subset of the State flags. With State A|B,
                       // an input trigger of type A passes and a trigger of type C fails.
                       if (ExecuteCommonChecks(session, panelEvent, target, evenPartitionId, eventSiteId,
                           eventInputId, allowedDrift) && (State.GetValue(context) & ((InputTrigger) target).TriggerType)== ((InputTrigger) target).TriggerType)
                           return Task.FromResult(true);

                       return Task.FromResult(false);
                   };
        }
    }
}
