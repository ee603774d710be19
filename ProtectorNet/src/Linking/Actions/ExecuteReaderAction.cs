/*
 * Applies a reader behavior override, chosen by the Action variable, to a single reader. The built
 * function resolves ReaderId, looks up the reader, and opens a session to the panel at the
 * reader's MAC address. It sends a ReaderBehaviorOverrideCommand for the reader's device index
 * only when that panel's firmware is ODM or TDM. The session is disposed when the using block ends
 * on either branch.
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
    /// This action executes reader.
    /// </summary>
    [ActionCategory( "Category_Reader" )]
	[ActionDescription( "ExecuteReader_Name", "ExecuteReader_Description" )]
    public class ExecuteReaderAction : ActionBase, IAction
    {
		#region Construction and Initialization
		/// <summary>
		/// Creates a new instance of an execute Reader action.
		/// </summary>
		/// <param name="parameters">The parameters which supply this action's dynamic property values.</param>
		public ExecuteReaderAction( Dictionary<string, Object> parameters )
			: base( parameters )
		{
			// Defaults (reader 0 and ReaderOutputSetLedOneBlinkShort) are set before
			// ParseParameters is called, so anything it assigns replaces them.
			ReaderId = new PrimitiveActionVariable<int>( 0 );
			Action = new PrimitiveActionVariable<ReaderBehaviorOverrides>( ReaderBehaviorOverrides.ReaderOutputSetLedOneBlinkShort );
			ParseParameters( parameters );
		}
		#endregion


		#region Action Properties
		[Required]
		[SupportsBinding]
		[UIHints( "foreignkey" )]
		[ActionDescription( "ExecuteReader_ReaderId_Name", "ExecuteReader_ReaderId_Description" )]
		[ParameterPriority( 1, true )]
        public PrimitiveActionVariable<int> ReaderId { get; set; }

		[Required]
		[SupportsBinding]
		[UIHints( "foreignkey" )]
		[ActionDescription( "ExecuteReader_Action_Name", "ExecuteReader_Action_Description" )]
		[ParameterPriority( 2, true )]
		public PrimitiveActionVariable<ReaderBehaviorOverrides> Action { get; set; }
		#endregion


		#region Action Meta-Properties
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

				var reader = await IOC.R<ILinkingDataManager>().FindReader( context, readerid );
				// When the reader is missing, the action returns before any session is opened.
				// ReaderId is resolved again for the message.
				if ( reader == null )
					return ActionResult.Error( String.Format( LinkingResources.Error_ReaderNotFoundFormat, ReaderId.GetValue( context ) ) );

				// The using block disposes the session on every exit, including both returns and
				// any exception thrown inside it.
				using ( var connection = await IOC.Resolve<ProtectorNet.Linking.PanelCommunicator.IPanelCommunicator>().GetSession( tenant, context, reader.PanelMacAddress ) )
				{
					// Only ODM and TDM firmware accept reader overrides. Other panels get the
					// not-supported error, and no command is sent.
					if ( connection.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM ||
						 connection.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM )
					{
						// Action is resolved only here, after the firmware check, so an expression
						// that fails to parse as a ReaderBehaviorOverrides name throws only for
						// supported panels. The byte cast keeps the low 8 bits, so a DeviceIndex
						// of 260 would be sent as 4.
						connection.SendCommand( new ReaderBehaviorOverrideCommand( connection.PanelId, (byte)reader.DeviceIndex, Action.GetValue( context ), false ) );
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
