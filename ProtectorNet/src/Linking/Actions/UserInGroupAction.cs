/*
 * Checks whether a user belongs to an access privilege group and reports the answer as the
 * action's result. It returns success when the data manager confirms membership and an error
 * otherwise. Both ids are read from the context before the lookup. Expense reports High rather
 * than Low.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_User"), ActionDescription("UserInGroup_Name", "UserInGroup_Description")]
	public class UserInGroupAction : ActionBase, IAction
	{
		public override ActionExpense Expense
		{
			get
			{
				return ActionExpense.High;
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
		[ActionDescription("UserInGroup_UserId_Name", "UserInGroup_UserId_Description"), UIHints("foreignkey")]
		public PrimitiveActionVariable<int> UserId
		{
			get;
			set;
		}
        [ParameterPriority(2, true)]
		[Required]
		[SupportsBinding]
		[ActionDescription("UserInGroup_AccessPrivilegeGroupId_Name", "UserInGroup_AccessPrivilegeGroupId_Description"), UIHints("foreignkey")]
		public PrimitiveActionVariable<int> AccessPrivilegeGroupId
		{
			get;
			set;
		}

		public UserInGroupAction(Dictionary<string, object> parameters) : base(parameters)
		{
			// Both ids default to zero and are set before ParseParameters.
			this.UserId = new PrimitiveActionVariable<int>(0);
			this.AccessPrivilegeGroupId = new PrimitiveActionVariable<int>(0);
			this.ParseParameters(parameters);
		}

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async (IActionContext context) =>
			{
				this.ValidateParameters(context, true);
				int userId = this.UserId.GetValue(context);
				int accessGroupId = this.AccessPrivilegeGroupId.GetValue(context);
				ILinkingDataManager iLinkingDataManager = IOC.R<ILinkingDataManager>(true);
				ITenantConfig tenant = context.Tenant;
				
				if (await iLinkingDataManager.UserInGroup(tenant, userId, accessGroupId))
				{
					return ActionResult.Success();
				}
				// The returned error has ErrorIsSilent set. Its message carries both ids; for
				// example, user 7 and group 3 give "User 7 Not in Group 3".
				ActionResult result = ActionResult.Error(new Exception(string.Format("User {0} Not in Group {1}", userId, accessGroupId)));
				result.ErrorIsSilent = true;
				return result;
			};
		}
	}
}
