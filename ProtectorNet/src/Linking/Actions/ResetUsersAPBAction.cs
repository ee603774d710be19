/*
 * Resets APB user states for one user. Validation runs first. The APB manager is then asked to
 * clear that user's states under the context's tenant, and success is returned once the call
 * completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.APB;
using ProtectorNet.Linking.ActionVariables;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_APB"), ActionDescription("ResetUsersAPB_Name", "ResetUsersAPB_Description")]
	public class ResetUsersAPBAction : ActionBase, IAction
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
		[ActionDescription("ResetUsersAPB_UserId_Name", "ResetUsersAPB_UserId_Description"), UIHints("foreignkey")]
		public PrimitiveActionVariable<int> UserId
		{
			get;
			set;
		}

		public ResetUsersAPBAction(Dictionary<string, object> parameters) : base(parameters)
		{
			this.UserId = new PrimitiveActionVariable<int>(0);
			this.ParseParameters(parameters);
		}

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async (IActionContext context) =>
			{
				this.ValidateParameters(context, true);
				IAPBManager manager = IOC.R<IAPBManager>(true);
				ITenantConfig tenant = context.Tenant;
				// The user id is read from the context at run time, so a bound value can differ on
				// each execution. The trailing argument is passed as null.
				await manager.ClearUserStatesByUser(tenant, UserId.GetValue(context), null);
				return ActionResult.Success();
			};
		}
	}
}
