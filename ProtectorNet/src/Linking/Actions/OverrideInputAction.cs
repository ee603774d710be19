namespace ProtectorNet.Linking.Actions
{
    using System.ComponentModel.DataAnnotations;
    using CommServer;
    using ActionVariables;
    using Resources;

    /// <summary>OverrideInput action</summary>
    [ActionDescription("OverrideInput_Name", "OverrideInput_Description")]
    [ActionCategory("Category_IO")]
    public class OverrideInputAction : InputActionBase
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
        /// Gets or sets the override input mode
        /// </summary>
        [Required]
        [SupportsBinding]        
        [ParameterPriority(2, true)]
        [ActionDescription("OverrideInput_Mode_Name", "OverrideInput_Mode_Description")]
        public PrimitiveActionVariable<InputOverrideType> Mode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OverrideInputAction" /> class
        /// </summary>
        /// <param name="parameters">Action parameters</param>
        public OverrideInputAction(System.Collections.Generic.Dictionary<string, object> parameters)
            : base(parameters)
        {
            // Seeded before parsing, so an action whose parameters omit the mode sends NotAllowed
            // rather than a null variable.
            Mode = new PrimitiveActionVariable<InputOverrideType>(InputOverrideType.NotAllowed);

            // Must run after the default is set; parsed values then replace the default.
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
                // Checks the bound values against this context before any panel is contacted.
                ValidateParameters(context, true);

                var inputId = InputId.GetValue(context);
                var inputSelection = await FindInput(context, inputId);
                // An unknown input ends the run as an error result and no panel session is opened.
                if (inputSelection == null)
                {
                    return ActionResult.Error(new System.Exception("Input Not Found"));
                }

                // The session is disposed when the using block ends, after the command has been
                // sent.
                using (var panelCommSession = await IOC.Resolve<PanelCommunicator.IPanelCommunicator>()
                    .GetSession(context.Tenant, context, inputSelection.PanelMacAddress, true))
                {
                    // The panel id is cast to uint and the device index to byte; an index above
                    // 255 would be truncated by the unchecked cast.
                    panelCommSession.SendCommand(new OverrideIOInputCommand((uint)(inputSelection.PanelId), Mode.GetValue(context), (byte)inputSelection.DeviceIndex));

                    return ActionResult.Success();
                }
            };
        }
    }
}
