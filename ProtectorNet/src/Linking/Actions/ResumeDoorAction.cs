namespace ProtectorNet.Linking.Actions
{
    using Resources;
    using CommServer;

    /// <summary>ResumeDoor action</summary>
    [ActionDescription("ResumeDoor_Name", "ResumeDoor_Description")]
    [ActionCategory("Category_Door")]
    public class ResumeDoorAction : DoorActionBase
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
        /// Initializes a new instance of the <see cref="ResumeDoorAction" /> class
        /// </summary>
        /// <param name="parameters">Action parameters</param>
        public ResumeDoorAction(System.Collections.Generic.Dictionary<string, object> parameters)
            : base(parameters)
        {
            // The door parameter comes from DoorActionBase; nothing else needs to be set before
            // parsing.
            ParseParameters(parameters);
        }

        /// <summary>
        /// Builds Execution function delegate
        /// </summary>
        /// <returns>Execution function delegate</returns>
        protected override System.Func<Linking.IActionContext, System.Threading.Tasks.Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                // Validation runs before the door lookup.
                ValidateParameters(context, true);

                var doorId = DoorId.GetValue(context);
                var doorSelection = await FindDoor(context, doorId);
                // The error message is localised and includes the requested door id.
                if (doorSelection == null)
                {
                    return ActionResult.Error(new System.Exception(string.Format(LinkingResources.Error_DoorNotFoundFormat, doorId)));
                }

                using (var panelCommSession = await IOC.Resolve<PanelCommunicator.IPanelCommunicator>()
                    .GetSession(context.Tenant, context, doorSelection.PanelMacAddress, true))
                {
                    // Built from the same command type as the override, so a door overridden by
                    // OverrideDoorAction goes back to its normal schedule.
                    panelCommSession.SendCommand(OverrideDoorCommand.CreateResumeCommand((uint)(doorSelection.PanelId), new int[] { (doorSelection.DeviceIndex) }));

                    return ActionResult.Success();
                }
            };
        }
    }
}
