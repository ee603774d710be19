/*
 * Resets APB user states for one site. After parameter validation it resolves the APB manager,
 * asks it to clear the states stored for the site id bound in the context under the context's
 * tenant, and then reports success. An exception from the manager passes out of the delegate
 * rather than becoming an error result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.APB;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_APB"), ActionDescription("ResetSitesAPB_Name", "ResetSitesAPB_Description")]
	public class ResetSitesAPBAction : ActionBase, IAction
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
		[ActionDescription("ResetSitesAPB_SiteId_Name", "ResetSitesAPB_SiteId_Description"), UIHints("foreignkey")]
		public PrimitiveActionVariable<int> SiteId
		{
			get;
			set;
		}

		public ResetSitesAPBAction(Dictionary<string, object> parameters) : base(parameters)
		{
			// Zero is only the starting value; ParseParameters runs next and may assign the real
			// site id.
			this.SiteId = new PrimitiveActionVariable<int>(0);
			this.ParseParameters(parameters);
		}

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async delegate(IActionContext context)
			{
				this.ValidateParameters(context, true);
				IAPBManager manager = IOC.R<IAPBManager>(true);
				ITenantConfig tenant = context.Tenant;
				var siteId = SiteId;
				await manager.ClearUserStatesBySite(tenant, siteId.GetValue(context));
				return ActionResult.Success();
			};
		}
	}
}
