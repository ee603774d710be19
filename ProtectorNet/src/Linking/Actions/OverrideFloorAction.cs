namespace ProtectorNet.Linking.Actions
{
    using System.ComponentModel.DataAnnotations;
    using Resources;
    using CommServer;
    using ActionVariables;

    /// <summary>OverrideFloor action</summary>
    [ActionDescription("OverrideFloor_Name", "OverrideFloor_Description")]
    [ActionCategory("Category_Floor")]
    public class OverrideFloorAction : FloorActionBase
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
        /// Gets or sets a value indicating whether to resume on next timezone.
        /// </summary>
        [Required]
        [SupportsBinding]        
        [ParameterPriority(3)]        
        [ActionDescription("OverrideFloor_ResumeOnNextTZ_Name", "OverrideFloor_ResumeOnNextTZ_Description")]
        public PrimitiveActionVariable<bool> ResumeOnNextTZ { get; set; }

        /// <summary>
        /// Gets or sets Time Zone Mode.
        /// </summary>
        [Required]
        [SupportsBinding]        
        [ParameterPriority(2, true)]        
        [ActionDescription("OverrideFloor_TimeZoneMode_Name", "OverrideFloor_TimeZoneMode_Description")]
        public PrimitiveActionVariable<FloorTimeZoneMode> TimeZoneMode { get; set; }

        /// <summary> Initializes a new instance of the <see cref="OverrideFloorAction" /> class </summary>
        /// <param name="parameters">Action parameters</param>
        public OverrideFloorAction(System.Collections.Generic.Dictionary<string, object> parameters)
            : base(parameters)
        {
            // Defaults used when parameters omit them: the override does not auto-resume and the
            // mode is Lockdown.
            ResumeOnNextTZ = new PrimitiveActionVariable<bool>(false);
            TimeZoneMode = new PrimitiveActionVariable<FloorTimeZoneMode>(FloorTimeZoneMode.Lockdown);

            // Runs after the defaults so that parsed values take their place.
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
                // Checks bound values against this context before the floor lookup.
                ValidateParameters(context, true);

                var floorId = FloorId.GetValue(context);
                var floorSelection = await FindFloor(context, floorId);
                // An unknown floor returns an error result without opening a panel session.
                if (floorSelection == null)
                {
                    return ActionResult.Error(new System.Exception("Floor Not Found"));
                }

                // The session is disposed at the end of the using block.
                using (var panelCommSession = await IOC.Resolve<PanelCommunicator.IPanelCommunicator>()
                    .GetSession(context.Tenant, context, floorSelection.PanelMacAddress, true))
                {
                    // The mode and resume flag are read from the context at execution time, so
                    // bound values can change between runs. The literal 1 and trailing 0 go to the
                    // command unchanged.
                    panelCommSession.SendCommand(new OverrideFloorCommand((uint)(floorSelection.PanelId), floorSelection.DeviceIndex,
                        1, TimeZoneMode.GetValue(context), ResumeOnNextTZ.GetValue(context), 0));

                    return ActionResult.Success();
                }
            };
        }
    }
}
