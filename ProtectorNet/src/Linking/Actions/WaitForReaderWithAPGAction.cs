/*
 * Filters reader events by access privilege group. The returned async predicate rejects any target
 * that is not a ReaderTrigger, that fails the shared partition, site, reader and drift checks, or
 * whose trigger type falls outside the State flags. Targets that remain are judged by group
 * membership, which can mean one data manager query per event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_Triggers"), ActionDescription("WaitForReaderWithAPG_Name", "WaitForReaderWithAPG_Description")]
	public class WaitForReaderWithAPGAction : WaitForTriggerActionBase, IAction
	{
        [ParameterPriority(7, true)]
		[Required]
		[SupportsBinding]
		[ActionDescription("WaitForReader_State_Name", "WaitForReader_State_Description"), UIHints("flag")]
		public PrimitiveActionVariable<ReaderTriggers> State
		{
			get;
			set;
		}
        [ParameterPriority(5, true)]
		[SupportsBinding]
		[ActionDescription("WaitForReader_ReaderId_Name", "WaitForReader_ReaderId_Description"), UIHints("foreignkey", "any")]
		public PrimitiveActionVariable<int> ReaderId
		{
			get;
			set;
		}
        [ParameterPriority(2, true)]
		[Required]
		[SupportsBinding]
		[ActionDescription("WaitForReaderWithAPG_AccessPrivilegeGroupId_Name", "WaitForReaderWithAPG_AccessPrivilegeGroupId_Description"), UIHints("foreignkey")]
		public PrimitiveActionVariable<int> AccessPrivilegeGroupId
		{
			get;
			set;
		}

		public override TriggerType TriggerType
		{
			get
			{
				return TriggerType.Reader;
			}
		}

		public WaitForReaderWithAPGAction(Dictionary<string, object> parameters) : base(parameters)
		{
			// The group id defaults to zero before ParseParameters, and a zero value changes the
			// outcome of the filter below.
			this.State = new PrimitiveActionVariable<ReaderTriggers>(ReaderTriggers.AccessGranted);
			this.ReaderId = new PrimitiveActionVariable<int>(0);
			this.AccessPrivilegeGroupId = new PrimitiveActionVariable<int>(0);
			this.ParseParameters(parameters);
		}

		protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context)
		{
			return async delegate(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase target)
			{
				if (!(target is ReaderTrigger))
				{
					return false;
				}
				int partitionId = context.PartitionId;
				int siteId = this.SiteId.GetValue(context);
				int readerId = this.ReaderId.GetValue(context);
				int apgId = this.AccessPrivilegeGroupId.GetValue(context);
				if (!this.ExecuteCommonChecks(session, panelEvent, target, partitionId, siteId, readerId, this.AllowedDrift.GetValue(context)))
				{
					return false;
				}
				// This is the same subset test as in the plain reader action: every bit of the
				// trigger type must be set in State.
				if ((this.State.GetValue(context) & ((ReaderTrigger)target).TriggerType) != ((ReaderTrigger)target).TriggerType)
				{
					return false;
				}
				// With a group id of zero, events without a user match and events with a user do
				// not. For example, a trigger carrying user 12 with group 0 is rejected, while a
				// trigger carrying no user id is accepted.
				if (apgId == 0 && !((ReaderTrigger)target).UserId.HasValue)
				{
					return true;
				}
				if (apgId == 0)
				{
					return false;
				}
				// With a non-zero group, a trigger without a user id falls through to false. A
				// trigger with a user id passes only if UserInGroup confirms membership under the
				// context's tenant.
				if (target != null && ((ReaderTrigger)target).UserId.HasValue)
				{
					int userId = ((ReaderTrigger)target).UserId.Value;
					ILinkingDataManager iLinkingDataManager = IOC.R<ILinkingDataManager>(true);
					ITenantConfig tenant = context.Tenant;
					
					if (await iLinkingDataManager.UserInGroup(tenant, userId, apgId))
					{
						return true;
					}
				}
				return false;
			};
		}
	}
}
