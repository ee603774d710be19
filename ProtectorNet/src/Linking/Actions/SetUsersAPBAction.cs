/*
 * Records a user as entering an area for APB purposes. The delegate looks up the user, then the
 * area, then the site that owns the area. It stops with a formatted not-found error at the first
 * lookup that returns null. Only when all three exist does it call UserIn, stamped with the
 * current UTC time and carrying the user's cards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.APB;
using ProtectorNet.Db;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;
using ProtectorNet.Resources;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_APB"), ActionDescription("SetUsersAPB_Name", "SetUsersAPB_Description")]
	public class SetUsersAPBAction : ActionBase, IAction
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
		[ActionDescription("SetUsersAPB_UserId_Name", "SetUsersAPB_UserId_Description"), UIHints("foreignkey")]
		public PrimitiveActionVariable<int> UserId
		{
			get;
			set;
		}
        [ParameterPriority(2, true)]
		[Required]
		[SupportsBinding]
		[ActionDescription("SetUsersAPB_AreaId_Name", "SetUsersAPB_AreaId_Description"), UIHints("foreignkey")]
		public PrimitiveActionVariable<int> AreaId
		{
			get;
			set;
		}

		public SetUsersAPBAction(Dictionary<string, object> parameters) : base(parameters)
		{
			// Both ids start at zero and are assigned before ParseParameters runs.
			this.UserId = new PrimitiveActionVariable<int>(0);
			this.AreaId = new PrimitiveActionVariable<int>(0);
			this.ParseParameters(parameters);
		}

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async (IActionContext context) =>
			{
				this.ValidateParameters(context, true);
				ILinkingDataManager iLinkingDataManager = IOC.R<ILinkingDataManager>(true);
				ITenantConfig tenant = context.Tenant;
				var userId = UserId;
				User user = await iLinkingDataManager.FindUser(context, userId.GetValue(context), true);
				if (user == null)
				{
					// The message reuses the id read from the context; for example, a bound value
					// of 42 produces the not-found text formatted with 42.
					return ActionResult.Error(new Exception(string.Format(LinkingResources.Error_UserNotFoundFormat, UserId.GetValue(context))));
				}
				ILinkingDataManager iLinkingDataManager2 = IOC.R<ILinkingDataManager>(true);
				ITenantConfig tenant2 = context.Tenant;
				var areaId = AreaId;
				Area area = await iLinkingDataManager2.FindArea(context, areaId.GetValue(context));
				if (area == null)
				{
					return ActionResult.Error(new Exception(string.Format(LinkingResources.Error_AreaNotFoundFormat, AreaId.GetValue(context))));
				}
				ILinkingDataManager iLinkingDataManager3 = IOC.R<ILinkingDataManager>(true);
				ITenantConfig tenant3 = context.Tenant;
				
				// The site id is not a parameter. It comes from the area just found, so the area
				// must be loaded before the site.
				Site site = await iLinkingDataManager3.FindSite(context, area.SiteId);
				if (site == null)
				{
					return ActionResult.Error(new Exception(string.Format(LinkingResources.Error_SiteNotFoundFormat, area.SiteId)));
				}
				// UserIn receives DateTime.UtcNow rather than a time from the context, so the
				// recorded entry time is the moment this action runs.
				IOC.R<IAPBManager>(true).UserIn(context.Tenant, DateTime.UtcNow, user, user.Cards, site, area);
				return ActionResult.Success();
			};
		}
	}
}
