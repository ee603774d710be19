/*
 * Regenerates byte tables for the panels in the context's partition. The execution delegate loads
 * those panels, asks the stored factory for a new table updater, and awaits its Update call. The
 * default updater stamps the generation with a version number computed from the current UTC time
 * and passes the panels to the byte table scheduler. A different factory can be passed to the
 * constructor to replace that updater.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.ByteTable;
using ProtectorNet.Db;
using ProtectorNet.Linking.Server;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_Panel"), ActionDescription("UpdatePanels_Name", "UpdatePanels_Description")]
	public class UpdatePanelsAction : ActionBase, IAction
	{
		public class DefaultTableUpdaterFactory : UpdatePanelsAction.ITableUpdaterFactory
		{
			public UpdatePanelsAction.ITableUpdater Create()
			{
				return new UpdatePanelsAction.DefaultTableUpdaterFactory.DefaultTableUpdater();
			}

			public class DefaultTableUpdater : UpdatePanelsAction.ITableUpdater
			{
				public async Task Update(ITenantConfig config, params HardwarePanel[] panels)
				{
					// StartNew with an async lambda returns Task<Task>, so the inner task is unwrapped
					// and awaited here, and Update returns only after generation finishes.
					await Task.Factory.StartNew<Task>(async () =>
					{
						await IOC.R<IByteTableScheduler>(true).GenerateTables(config, TableUpdateHelper.CalculateVersionNumber(new DateTime?(DateTime.UtcNow)), panels);
					}).Unwrap();
					
				}
			}
		}

		public interface ITableUpdater
		{
			Task Update(ITenantConfig config, params HardwarePanel[] panels);
		}

		public interface ITableUpdaterFactory
		{
			UpdatePanelsAction.ITableUpdater Create();
		}

		/// <summary>
		/// This is never null after construction, because a null argument is replaced by the
		/// default factory.
		/// </summary>
		private UpdatePanelsAction.ITableUpdaterFactory factory;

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

		public UpdatePanelsAction(Dictionary<string, object> parameters, UpdatePanelsAction.ITableUpdaterFactory factory = null)
		{
			this.ParseParameters(parameters);
			this.factory = (factory ?? new UpdatePanelsAction.DefaultTableUpdaterFactory());
		}

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async delegate(IActionContext context)
			{
				this.ValidateParameters(context, true);
				ILinkingDataManager iLinkingDataManager = IOC.R<ILinkingDataManager>(true);
				
				IEnumerable<HardwarePanel> panels = await iLinkingDataManager.FindPanelsByPartition(context);
				// Create is called on every execution, so each run gets its own updater. ToArray
				// reads the panel sequence once, and an empty partition yields an empty array that
				// is passed on to Update.
				await this.factory.Create().Update(context.Tenant, panels.ToArray<HardwarePanel>());
				return ActionResult.Success();
			};
		}
	}
}
