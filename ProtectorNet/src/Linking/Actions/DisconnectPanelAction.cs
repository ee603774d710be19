/*
 * Forces a logout on one panel for a set number of minutes. The execution validates parameters and
 * opens a panel session by numeric panel id through the resolved IPanelCommunicator. It sends one
 * ForcedLogoutCommand that carries the duration as a byte, then reports success. The using block
 * disposes the session when it ends, including on the return path.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;
    using ProtectorNet.Linking.PanelCommunicator;
    using CommServer;

    [ActionCategory("Category_Panel")]
    [ActionDescription("DisconnectPanel_Name", "DisconnectPanel_Description")]
    public class DisconnectPanelAction : ActionBase
    {
        /// <summary>
        /// Used as the constructor's starting value and in the DefaultValue attribute, so both give
        /// the same default of 1.
        /// </summary>
        private const Int32 Default_Disconnection_Time = 1;
        public override ActionExpense Expense { get { return ActionExpense.Low; } }
        public override bool SupportsFail { get { return true; } }
        public override bool SupportsTimeout { get { return false; } }

        [Required]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("DisconnectPanel_PanelId_Name", "DisconnectPanel_PanelId_Description")]
        [ParameterPriority(Priority = 1, RequiresValue = true)]
        public PrimitiveActionVariable<Int32> PanelId { get; set; }

        /// <summary>
        /// The declared range of 1 to 255 matches the span of the Byte that the value is cast to
        /// when the command is built.
        /// </summary>
        [Required]
        [SupportsBinding]
        [UIHints("minutes")]
        [Range(1, Byte.MaxValue)]
        [ActionDescription("DisconnectPanel_DisconnectionTime_Name", "DisconnectPanel_DisconnectionTime_Description")]
        [DefaultValue(Default_Disconnection_Time)]
        [ParameterPriority(Priority = 2, RequiresValue = true)]
        public PrimitiveActionVariable<Int32> DisconnectionTime { get; set; }

        public DisconnectPanelAction(Dictionary<string, object> parameters) : base(parameters)
        {
            PanelId = new PrimitiveActionVariable<Int32>(0);
            DisconnectionTime = new PrimitiveActionVariable<Int32>(Default_Disconnection_Time);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                this.ValidateParameters(context, true);

                // The Int32 id is cast to uint for the session lookup.
                using (var session = await IOC.Resolve<IPanelCommunicator>().GetSession(context.Tenant, context, (uint)this.PanelId.GetValue(context)))
                {
                    // The Byte cast keeps the low eight bits of the Int32, so 30 is sent as 30 and
                    // 300 would become 44.
                    session.SendCommand(new ForcedLogoutCommand(session.PanelId, (Byte)DisconnectionTime.GetValue(context)));
                    return ActionResult.Success();
                }
            };
        }
    }
}
