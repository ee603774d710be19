namespace ProtectorNet.Linking.Actions
{
    using Resources;
    using CommServer;

    /// <summary>ResumeFloor action</summary>
    [ActionDescription("ResumeFloor_Name", "ResumeFloor_Description")]
    [ActionCategory("Category_Floor")]
    public class ResumeFloorAction : FloorActionBase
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
        /// Initializes a new instance of the <see cref="ResumeFloorAction" /> class
        /// </summary>
        /// <param name="parameters">Action parameters</param>
        public ResumeFloorAction(System.Collections.Generic.Dictionary<string, object> parameters)
            : base(parameters)
        {
            // This action has no parameters of its own; the floor comes from the base class.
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
                // Validation runs before any lookup, so invalid bindings fail early.
                ValidateParameters(context, true);

                var floorId = FloorId.GetValue(context);
                var floorSelection = await FindFloor(context, floorId);
                // Unlike the override action, the error message is localised and includes the
                // requested floor id.
                if (floorSelection == null)
                {
                    return ActionResult.Error(new System.Exception(string.Format(LinkingResources.Error_FloorNotFoundFormat, floorId)));
                }

                using (var panelCommSession = await IOC.Resolve<PanelCommunicator.IPanelCommunicator>()
                    .GetSession(context.Tenant, context, floorSelection.PanelMacAddress, true))
                {
                    // The literal 1 is passed as in OverrideFloorAction, so the two commands
                    // match.
                    panelCommSession.SendCommand(new ResumeFloorCommand((uint)(floorSelection.PanelId), floorSelection.DeviceIndex, 1));

                    return ActionResult.Success();
                }
            };
        }
    }
}
