/*
 * Ends emergency alarm mode on a panel. After validation it opens a communicator session for the
 * panel id read from the context and sends one stop command addressed with the session's PanelId.
 * The session is disposed afterwards, and success is returned as soon as SendCommand returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_Panel"), ActionDescription("StopEmergencyAlarm_Name", "StopEmergencyAlarm_Description")]
	public class StopEmergencyAlarmAction : ActionBase, IAction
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
		[SupportsBinding, UIHints("foreignkey")]
		[ActionDescription("StopEmergencyAlarm_Panel_Name", "StopEmergencyAlarm_Panel_Description")]
		public PrimitiveActionVariable<int> PanelId
		{
			get;
			set;
		}

		public StopEmergencyAlarmAction(Dictionary<string, object> parameters) : base(parameters)
		{
			// Zero is a placeholder set before ParseParameters. ValidateParameters runs at
			// execution time, not here.
			this.PanelId = new PrimitiveActionVariable<int>(0);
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
				// As in the start action, the id is cast to uint, so the session lookup key is
				// unsigned and a negative value wraps instead of failing.
				IPanelCommunicatorSession panelCommunicatorSession = await panelCommunicator.GetSession(tenant, context, (uint)panelId.GetValue(context), true);
				using (IPanelCommunicatorSession panelCommunicatorSession2 = panelCommunicatorSession)
				{
					panelCommunicatorSession2.SendCommand(new ICommand[]
					{
						new StopEmergencyAlarmModeCommand(panelCommunicatorSession2.PanelId)
					});
					return ActionResult.Success();
				}
			};
		}
	}
}
