/*
 * Builds the event filter for a wait-for-reader trigger. The factory method returns a synchronous
 * predicate over panel events, with its answers wrapped in completed tasks. It accepts only
 * ReaderTrigger targets that pass the shared checks on partition, site, reader and allowed drift,
 * and whose trigger type lies inside the configured State flags. When a user id is set, the
 * trigger's user must also match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_Triggers"), ActionDescription("WaitForReader_Name", "WaitForReader_Description")]
	public class WaitForReaderAction : WaitForTriggerActionBase, IAction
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
        [ParameterPriority(6, true)]
		[SupportsBinding]
		[ActionDescription("WaitForReader_UserId_Name", "WaitForReader_UserId_Description"), UIHints("foreignkey", "any")]
		public PrimitiveActionVariable<int> UserId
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

		public WaitForReaderAction(Dictionary<string, object> parameters) : base(parameters)
		{
			// State starts as AccessGranted and ReaderId and UserId start at zero, all before
			// ParseParameters runs.
			this.State = new PrimitiveActionVariable<ReaderTriggers>(ReaderTriggers.AccessGranted);
			this.ReaderId = new PrimitiveActionVariable<int>(0);
			this.UserId = new PrimitiveActionVariable<int>(0);
			this.ParseParameters(parameters);
		}

		protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context)
		{
			return delegate(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase target)
			{
				if (!(target is ReaderTrigger))
				{
					return Task.FromResult<bool>(false);
				}
				int partitionId = context.PartitionId;
				int siteId = this.SiteId.GetValue(context);
				int readerId = this.ReaderId.GetValue(context);
				int userId = this.UserId.GetValue(context);
				if (!this.ExecuteCommonChecks(session, panelEvent, target, partitionId, siteId, readerId, this.AllowedDrift.GetValue(context)))
				{
                    return Task.FromResult<bool>(false);
				}
				// This is a subset test: the trigger's type passes only if all of its bits are set
				// in State. With State bits 0b0110, a trigger of 0b0100 gives 0b0100 and passes,
				// while a trigger of 0b0001 gives 0 and fails.
				if ((this.State.GetValue(context) & ((ReaderTrigger)target).TriggerType) != ((ReaderTrigger)target).TriggerType)
				{
                    return Task.FromResult<bool>(false);
				}
				// A user id of zero skips the user check, so any user matches. Otherwise a trigger
				// with no user id is rejected.
				if (userId != 0)
				{
					int? triggerUserId = ((ReaderTrigger)target).UserId;
					if (!(triggerUserId.HasValue && triggerUserId.Value == userId))
					{
						return Task.FromResult<bool>(false);
					}
				}
                return Task.FromResult<bool>(true);
			};
		}
	}
}
