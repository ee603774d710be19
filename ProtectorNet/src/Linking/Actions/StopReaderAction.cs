/*
 * Sends a reader behavior override to a single reader, using the command constructor that takes a
 * true flag and no behavior value, unlike ExecuteReaderAction. The built function resolves
 * ReaderId, finds the reader, and opens a session to its panel by MAC address. It sends the
 * command only when the panel firmware is ODM or TDM.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using ProtectorNet.CommServer;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;
using ProtectorNet.Resources;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// This action stops reader.
    /// </summary>
    [ActionCategory( "Category_Reader" )]
	[ActionDescription( "StopReader_Name", "StopReader_Description" )]
    public class StopReaderAction : ActionBase, IAction
    {
		#region Construction and Initialization
		/// <summary>
		/// Creates a new instance of a stop Reader action.
		/// </summary>
		/// <param name="parameters">The parameters which supply this action's dynamic property values.</param>
		public StopReaderAction( Dictionary<string, Object> parameters )
			: base( parameters )
		{
			// The default of 0 is set before ParseParameters is called, so anything it assigns
			// replaces it.
			ReaderId = new PrimitiveActionVariable<int>( 0 );
			ParseParameters( parameters );
		}
		#endregion


		#region Action Properties
		[Required]
		[SupportsBinding]
		[UIHints( "foreignkey" )]
		[ActionDescription( "StopReader_ReaderId_Name", "StopReader_ReaderId_Description" )]
		[ParameterPriority( 1, true )]
        public PrimitiveActionVariable<int> ReaderId { get; set; }
		#endregion


		#region Action Meta-Properties
		/// <summary>
		/// These meta-properties only report flags: low expense, able to fail, and no timeout
		/// support.
		/// </summary>
		public override ActionExpense Expense
		{
			get { return ActionExpense.Low; }
		}
		public override Boolean SupportsFail
		{
			get { return true; }
		}
		public override Boolean SupportsTimeout
		{
			get { return false; }
		}
		#endregion


		#region Action Execution
		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async context =>
			{
				ValidateParameters( context );

				var tenant = context.Tenant;
				var readerid = ReaderId.GetValue( context );

				var reader = await IOC.R<ILinkingDataManager>().FindReader(context, readerid );
				// When the reader is missing, the action returns before any session is opened.
				// ReaderId is resolved again for the message.
				if ( reader == null )
					return ActionResult.Error( String.Format( LinkingResources.Error_ReaderNotFoundFormat, ReaderId.GetValue( context ) ) );

				// The using block disposes the session whichever branch returns.
				using ( var connection = await IOC.Resolve<ProtectorNet.Linking.PanelCommunicator.IPanelCommunicator>().GetSession( tenant, context, reader.PanelMacAddress ) )
				{
					// Only ODM and TDM firmware accept the override. Other panels get the
					// not-supported error, and no command is sent.
					if ( connection.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM ||
						 connection.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM )
					{
						// The byte cast keeps the low 8 bits of DeviceIndex. Success is returned
						// as soon as SendCommand returns.
						connection.SendCommand( new ReaderBehaviorOverrideCommand( connection.PanelId, (byte)reader.DeviceIndex, true ) );
						return ActionResult.Success();
					}
					else
					{
						return ActionResult.Error( LinkingResources.IOElevator_NotSupported_Error );
					}
				}
			};
		}
		#endregion
    }
}
