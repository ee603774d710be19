namespace ProtectorNet.Linking.Actions
{
    using System.ComponentModel.DataAnnotations;
    using CommServer;
    using ActionVariables;
    using Resources;

    /// <summary>
    /// OverrideDoor action
    /// </summary>
    [ActionDescription("OverrideDoor_Name", "OverrideDoor_Description")]
    [ActionCategory("Category_Door")]
    public class OverrideDoorAction : DoorActionBase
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
        [ActionDescription("OverrideDoor_ResumeOnNextTZ_Name", "OverrideDoor_ResumeOnNextTZ_Description")]
        public PrimitiveActionVariable<bool> ResumeOnNextTZ { get; set; }

        /// <summary>
        /// Gets or sets Time Zone Mode.
        /// </summary>
        [Required]
        [SupportsBinding]        
        [ParameterPriority(2,true)]        
        [ActionDescription("OverrideDoor_TimeZoneMode_Name", "OverrideDoor_TimeZoneMode_Description")]
        public PrimitiveActionVariable<DoorTimeZoneMode> TimeZoneMode { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the OverrideDoorAction class.
        /// </summary>
        /// <param name="parameters">Action that contains parameter field</param>
        public OverrideDoorAction(System.Collections.Generic.Dictionary<string, object> parameters)
            : base(parameters)
        {
            // Defaults: an endless override in Lockdown mode unless parameters say otherwise.
            ResumeOnNextTZ = new PrimitiveActionVariable<bool>(false);
            TimeZoneMode = new PrimitiveActionVariable<DoorTimeZoneMode>(DoorTimeZoneMode.Lockdown);
                        
            // Called after the defaults are set so that parsed values take their place.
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
                // Validates the bound values for this context before the door lookup.
                ValidateParameters(context, true);

                var doorId = DoorId.GetValue(context);
                var doorSelection = await FindDoor(context, doorId);
                // An unknown door returns an error result and no panel is contacted.
                if (doorSelection == null)
                {
                    return ActionResult.Error(new System.Exception("Door Not Found"));
                }

                using (var panelCommSession = await IOC.Resolve<PanelCommunicator.IPanelCommunicator>()
                    .GetSession(context.Tenant, context, doorSelection.PanelMacAddress, true))
                {
                    // When ResumeOnNextTZ is true, an auto-resume override is built; otherwise the
                    // override stays until a resume command is sent. Both forms target one door,
                    // sent as a single-element index array.
                    panelCommSession.SendCommand(ResumeOnNextTZ.GetValue(context) ?
                        OverrideDoorCommand.CreateAutoResumeOverrideCommand((uint)(doorSelection.PanelId), TimeZoneMode.GetValue(context), new int[] { (doorSelection.DeviceIndex) })
                        : OverrideDoorCommand.CreateEndlessOverrideCommand((uint)(doorSelection.PanelId), TimeZoneMode.GetValue(context), new int[] { (doorSelection.DeviceIndex) }));

                    return ActionResult.Success();
                }
            };
        }
    }
}
