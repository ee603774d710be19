/*
 * Sends a relay override command to one panel output. The action reads the output index from the
 * context and asks the base class to locate that output. It then opens a communicator session to
 * the panel that owns the output, found by its MAC address, and sends one override in the chosen
 * mode. If the output is not found, the run ends with an error before any session is opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Linking.Server;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_IO"), ActionDescription("OverrideOutput_Name", "OverrideOutput_Description")]
	public class OverrideOutputAction : OutputActionBase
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
        [ParameterPriority(2, true)]
		[SupportsBinding, Required]
		[ActionDescription("OverrideOutput_Mode_Name", "OverrideOutput_Mode_Description")]
		public PrimitiveActionVariable<RelayOverrideType> Mode
		{
			get;
			set;
		}

		public OverrideOutputAction(Dictionary<string, object> parameters) : base(parameters)
		{
			// This runs before ParseParameters, so any value that call assigns replaces this
			// default.
			this.Mode = new PrimitiveActionVariable<RelayOverrideType>(RelayOverrideType.Activate);
			this.ParseParameters(parameters);
		}

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async (IActionContext context) =>
			{
				this.ValidateParameters(context, true);
				int outputIndex = this.OutputId.GetValue(context);
				DeviceAssociationInfo outputSelection = await base.FindOutput(context, outputIndex);
				if (outputSelection == null)
				{
					return ActionResult.Error(new Exception("Output Not Found"));
				}
				IPanelCommunicator panelCommunicator = IOC.Resolve<IPanelCommunicator>(true);
				ITenantConfig tenant = context.Tenant;
				string panelMacAddress = outputSelection.PanelMacAddress;
				IPanelCommunicatorSession panelCommunicatorSession = await panelCommunicator.GetSession(tenant, context, panelMacAddress, true);
				// The using block disposes the session right after the command is sent. The device
				// index is wrapped in a one-element array, so only this output is overridden.
				using (IPanelCommunicatorSession panelCommunicatorSession2 = panelCommunicatorSession)
				{
					panelCommunicatorSession2.SendCommand(CommandHelper.OverrideOutput(panelCommunicatorSession2.UnderlyingSession, this.Mode.GetValue(context), new int[]
					{
						outputSelection.DeviceIndex
					}));
					return ActionResult.Success();
				}
			};
		}
	}
}
