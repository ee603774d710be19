namespace ProtectorNet.Linking.Actions
{    
    using CommServer;
    using Resources;
    
    /// <summary>PulseDoor action</summary>
    [ActionDescription("PulseDoor_Name", "PulseDoor_Description")]
    [ActionCategory("Category_Door")]
    public class PulseDoorAction : DoorActionBase
    {                                   
        /// <summary>
        /// Gets the expense of action
        /// </summary>
        public override ActionExpense Expense
        { get { return ActionExpense.Low; } }

        /// <summary>
        /// Gets a value indicating whether action supports fail
        /// </summary>
        public override bool SupportsFail
        { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether action supports timeout
        /// </summary>
        public override bool SupportsTimeout
        { get { return false; } }

        /// <summary>
        /// Initializes a new instance of the PulseDoorAction class.
        /// </summary>
        /// <param name="parameters">Action that contains parameter field</param>
        public PulseDoorAction(System.Collections.Generic.Dictionary<string, object> parameters)
            : base(parameters)
        {            
            // The door parameter comes from DoorActionBase; no other defaults are needed.
            ParseParameters(parameters);
        }

        /// <summary>
        /// Executes the Pulse Door Action
        /// </summary>
        /// <returns>Result of the door pulse</returns>
        protected override System.Func<Linking.IActionContext, System.Threading.Tasks.Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {                
                // Validation runs before the door lookup.
                ValidateParameters(context, true);
                
                var doorId = DoorId.GetValue(context);
                var doorSelection = await FindDoor(context, doorId);
                // An unknown door returns an error without contacting a panel.
                if (doorSelection == null)
                {
                    return ActionResult.Error(new System.Exception("Door Not Found"));                    
                }

                using (var panelCommSession = await IOC.Resolve<PanelCommunicator.IPanelCommunicator>()
                    .GetSession(context.Tenant, context, doorSelection.PanelMacAddress, true))
                {
                    // Opens the door once. How long it stays open is decided by the panel, not by
                    // this action.
                    panelCommSession.SendCommand(new OpenDoorCommand((uint)(doorSelection.PanelId), doorSelection.DeviceIndex));

                    return ActionResult.Success();
                }
            };
        }
    }
}
