/*
 * Starts emergency alarm mode on a panel. The panel id is read from the context and cast to uint
 * to open a communicator session. A start command carrying the chosen action code is built from
 * the session's own PanelId and sent as a single command. The session is disposed when the using
 * block ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_Panel"), ActionDescription("StartEmergencyAlarm_Name", "StartEmergencyAlarm_Description")]
	public class StartEmergencyAlarmAction : ActionBase, IAction
	{
		public override ActionExpense Expense
		{
			get
			{
				return ActionExpense.Low;
			}
		}

		public override bool SupportsFail
		{
			get
			{
				return true;
			}
		}

		public override bool SupportsTimeout
		{
			get
			{
				return false;
			}
		}
        [ParameterPriority(1, true)]
		[Required]
		[SupportsBinding]
		[ActionDescription("StartEmergencyAlarm_Panel_Name", "StartEmergencyAlarm_Panel_Description"), UIHints("foreignkey")]
		public PrimitiveActionVariable<int> PanelId
		{
			get;
			set;
		}
        [ParameterPriority(2, true)]
		[Required]
		[SupportsBinding]
		[ActionDescription("StartEmergencyAlarm_ActionCode_Name", "StartEmergencyAlarm_ActionCode_Description")]
		public PrimitiveActionVariable<InputActionCodeOld> ActionCode
		{
			get;
			set;
		}

		public StartEmergencyAlarmAction(Dictionary<string, object> parameters) : base(parameters)
		{
			this.PanelId = new PrimitiveActionVariable<int>(0);
			// This default action code stays in place unless ParseParameters assigns another. Both
			// defaults are set before that call.
			this.ActionCode = new PrimitiveActionVariable<InputActionCodeOld>(InputActionCodeOld.Fire_Unlock_All_Doors_With_Buzzer);
			this.ParseParameters(parameters);
		}

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async (IActionContext context) =>
			{
				this.ValidateParameters(context, true);
				IPanelCommunicator panelCommunicator = IOC.Resolve<IPanelCommunicator>(true);
				ITenantConfig tenant = context.Tenant;
				var panelId = PanelId;
				// In the default unchecked context the cast does not throw, so a negative bound id
				// such as -1 becomes 4294967295.
				IPanelCommunicatorSession panelCommunicatorSession = await panelCommunicator.GetSession(tenant, context, (uint)panelId.GetValue(context), true);
				using (IPanelCommunicatorSession panelCommunicatorSession2 = panelCommunicatorSession)
				{
					// The command takes the panel id reported by the session, not the raw
					// parameter value.
					var command = new StartEmergencyAlarmCommand(panelCommunicatorSession2.PanelId, ActionCode.GetValue(context));
					
					panelCommunicatorSession2.SendCommand(new ICommand[]
					{
						command
					});
					return ActionResult.Success();
				}
			};
		}
	}
}
