/*
 * Waits for a floor trigger whose floor and state match the configured parameters. Matching uses
 * the shared partition, site, device and time-drift checks from WaitForTriggerActionBase.
 * Parameter values are taken from the context when the filter runs, not when the action is built.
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
    [ActionDescription("WaitForFloor_Name", "WaitForFloor_Description", false)]
    public class WaitForFloorAction : WaitForTriggerActionBase, IAction
    {
        [Required]
        [SupportsBinding]
        [UIHints("flag")]
        [ParameterPriority(6)]
        [ActionDescription("WaitForFloor_State_Name", "WaitForFloor_State_Description", false)]
        public PrimitiveActionVariable<FloorTriggers> State { get; set; }

        /// <summary>
        /// This parameter is optional. Leaving it at 0 matches a trigger from any floor, since the
        /// common check ignores a device id of 0.
        /// </summary>
        [SupportsBinding]
        [UIHints("foreignkey", "any")]
        [ParameterPriority(5)]
        [ActionDescription("WaitForFloor_FloorId_Name", "WaitForFloor_FloorId_Description", false)]
        public PrimitiveActionVariable<int> FloorId { get; set; }

        public override TriggerType TriggerType
        {
            get { return TriggerType.Floor; }
        }

        public WaitForFloorAction(Dictionary<string, object> parameters)
            : base(parameters)
        {
            State = new PrimitiveActionVariable<FloorTriggers>(FloorTriggers.Undefined);
            FloorId = new PrimitiveActionVariable<int>(0);
            // ParseParameters runs last, so values it assigns from the dictionary take precedence
            // over the defaults set just above.
            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(
            IActionContext context)
        {
            return (session, panelEvent, target) =>
                   {
                       if (!(target is FloorTrigger))
                           return Task.FromResult(false);

                       int evenPartitionId = context.PartitionId;
                       int eventSiteId = SiteId.GetValue(context);
                       int eventFloorId = FloorId.GetValue(context);

                       int allowedDrift = AllowedDrift.GetValue(context);

                       // The State flags must contain all the bits of the trigger's type. With
                       // State A|B, a floor trigger of type B matches, and one of type B|C does
                       // not.
                       if (ExecuteCommonChecks(session, panelEvent, target, evenPartitionId, eventSiteId,
                           eventFloorId, allowedDrift) && (State.GetValue(context) & ((FloorTrigger) target).TriggerType)==((FloorTrigger) target).TriggerType)
                           return Task.FromResult(true);

                       return Task.FromResult(false);
                   };
        }
    }
}
