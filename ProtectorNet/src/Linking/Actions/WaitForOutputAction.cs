/*
 * Waits for an output trigger whose output and state match the configured parameters. The shared
 * listening, timeout and drift logic comes from WaitForTriggerActionBase. The filter accepts only
 * OutputTrigger targets and evaluates the bound parameter values per event.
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
    [ActionCategory("Triggers", false)]
    [ActionDescription("WaitForOutput_Name", "WaitForOutput_Description", false)]
    public class WaitForOutputAction : WaitForTriggerActionBase, IAction
    {
        [Required]
        [SupportsBinding]
        [UIHints("flag")]
        [ParameterPriority(6)]
        [ActionDescription("WaitForOutput_State_Name", "WaitForOutput_State_Description", false)]
        public PrimitiveActionVariable<OutputTriggers> State { get; set; }

        /// <summary>
        /// This parameter may stay at 0, which matches triggers from every output. The common check
        /// skips the device comparison when the id is 0.
        /// </summary>
        [SupportsBinding]
        [UIHints("foreignkey", "any")]
        [ParameterPriority(5)]
        [ActionDescription("WaitForOutput_OutputId_Name", "WaitForOutput_OutputId_Description", false)]
        public PrimitiveActionVariable<int> OutputId { get; set; }

        public override TriggerType TriggerType
        {
            get { return TriggerType.Output; }
        }

        public WaitForOutputAction(Dictionary<string, object> parameters)
            : base(parameters)
        {
            State = new PrimitiveActionVariable<OutputTriggers>(OutputTriggers.Undefined);
            OutputId = new PrimitiveActionVariable<int>(0);
            // The defaults are assigned before this call, so any value parsed from the parameters
            // replaces them rather than the other way round.
            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(
            IActionContext context)
        {
            return (session, panelEvent, target) =>
                   {
                       if (!(target is OutputTrigger))
                           return Task.FromResult(false);

                       int evenPartitionId = context.PartitionId;
                       int eventSiteId = SiteId.GetValue(context);
                       int evenDeviceId = OutputId.GetValue(context);

                       int allowedDrift = AllowedDrift.GetValue(context);

                       // The operands are swapped compared with the other wait actions, but the
                       // test is the same because bitwise AND is symmetric. It passes only when
                       // every bit of the trigger's type is present in State, for example type A
                       // against State A|B.
                       if (ExecuteCommonChecks(session, panelEvent, target, evenPartitionId, eventSiteId,
                           evenDeviceId,
                           allowedDrift) && (((OutputTrigger) target).TriggerType & State.GetValue(context)) ==
                                                ((OutputTrigger) target).TriggerType)
                           return Task.FromResult(true);

                       return Task.FromResult(false);
                   };
        }
    }
}
