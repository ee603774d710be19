/*
 * Waits for a door trigger that matches the configured door and state flags, using the listening
 * and time-window logic of WaitForTriggerActionBase. The filter it builds reads its parameter
 * values from the action context each time an event arrives. It accepts only DoorTrigger targets.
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
    [ActionDescription("WaitForDoor_Name", "WaitForDoor_Description", false)]
    public class WaitForDoorAction : WaitForTriggerActionBase, IAction
    {
        [Required]
        [SupportsBinding]
        [ParameterPriority(6)]
        [UIHints("flag")]
        [ActionDescription("WaitForDoor_State_Name", "WaitForDoor_State_Description", false)]
        public PrimitiveActionVariable<DoorTriggers> State { get; set; }

        /// <summary>
        /// The value is not required. A value of 0 means any door, because ExecuteCommonChecks
        /// skips the device comparison when deviceId is 0.
        /// </summary>
        [SupportsBinding]
        [UIHints("foreignkey", "any")]
        [ParameterPriority(5)]
        [ActionDescription("WaitForDoor_DoorId_Name", "WaitForDoor_DoorId_Description", false)]
        public PrimitiveActionVariable<int> DoorId { get; set; }

        public override TriggerType TriggerType
        {
            get { return TriggerType.Door; }
        }

        public WaitForDoorAction(Dictionary<string, object> parameters)
            : base(parameters)
        {
            State = new PrimitiveActionVariable<DoorTriggers>(DoorTriggers.Undefined);
            DoorId = new PrimitiveActionVariable<int>(0);
            // This call comes after the defaults are assigned, so any value it sets from the
            // parameters is not overwritten by them.
            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(
            IActionContext context)
        {
            return (session, panelEvent, target) =>
                   {
                       if (!(target is DoorTrigger))
                           return Task.FromResult(false);

                       int evenPartitionId = context.PartitionId;
                       int eventSiteId = SiteId.GetValue(context);
                       int evenDeviceId = DoorId.GetValue(context);

                       int allowedDrift = AllowedDrift.GetValue(context);

                       // A trigger matches only if every bit of its TriggerType is also set in
                       // State. For example, if State is A|B, a trigger of type A passes, but a
                       // trigger of type A|C fails because C is missing from State.
                       if (ExecuteCommonChecks(session, panelEvent, target, evenPartitionId, eventSiteId,
                           evenDeviceId,
                           allowedDrift) && (State.GetValue(context) & ((DoorTrigger) target).TriggerType) ==
                                                ((DoorTrigger) target).TriggerType)
                           return Task.FromResult(true);

                       return Task.FromResult(false);
                   };
        }
    }
}
