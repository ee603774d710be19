/*
 * Disables a user both in the data store and on the panels. The built function resolves UserId,
 * looks the user up through ILinkingDataManager, and marks the user disabled there. It then sends
 * a UserDisableCommand for each of the user's non-deleted cards to every panel that
 * IPanelStateManager reports as connected for the tenant. The data store is updated before any
 * panel command is sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

using ProtectorNet.CommServer;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;
using ProtectorNet.Resources;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// This action disables a user.
    /// </summary>
    [ActionCategory( "Category_User" )]
	[ActionDescription( "DisableUser_Name", "DisableUser_Description" )]
    public class DisableUserAction : ActionBase, IAction
    {
		#region Construction and Initialization
		/// <summary>
		/// Creates a new instance of a disable user action.
		/// </summary>
		/// <param name="parameters">The parameters which supply this action's dynamic property values.</param>
		public DisableUserAction( Dictionary<string, Object> parameters )
			: base( parameters )
		{
            // The default of 0 is set before ParseParameters is called, so anything it assigns
            // replaces it.
            UserId = new PrimitiveActionVariable<int>( 0 );
			ParseParameters( parameters );
		}
		#endregion


		#region Action Properties
		[Required]
		[SupportsBinding]
		[UIHints( "foreignkey" )]
		[ActionDescription( "DisableUser_Action_UserId_Name", "DisableUser_Action_UserId_Description" )]
		[ParameterPriority( 1, true )]
        public PrimitiveActionVariable<int> UserId { get; set; }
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
                var userid = UserId.GetValue( context );

                User user = await IOC.R<ILinkingDataManager>().FindUser( context, userid, true );
                // When no user is found, nothing is changed. UserId is resolved a second time for
                // the message, so an expression is evaluated again.
                if ( user == null )
					return ActionResult.Error( new Exception( String.Format( LinkingResources.Error_UserNotFoundFormat, UserId.GetValue( context ) ) ) );

                await IOC.R<ILinkingDataManager>().DisableUser(context, user.Id);

                // Only panels connected at this moment get a command. If none are connected, the
                // data-store change still stands and the action returns Success.
                IEnumerable < IPanelSession > connected = await IOC.R<IPanelStateManager>().Connected( tenant );
                foreach( var panel in connected )
                {
                    // Cards with DeletedOn set are skipped. Commands sent equal connected panels
                    // times live cards, so 3 panels and 2 live cards give 6 sends, each awaited in
                    // turn.
                    foreach( var card in user.Cards.Where( a => !a.DeletedOn.HasValue ) )
                    {
                        await panel.Send( new UserDisableCommand( panel.PanelId, (ushort)card.SiteCode, (uint)card.CardNumber ) );
                    }
                }

                return ActionResult.Success();
			};
		}
		#endregion
    }
}
