/*
 * Stops the sound on one panel. The execution validates parameters and opens a session by the
 * panel's numeric id through the resolved IPanelCommunicator. It sends a StopSoundCommand when the
 * firmware type allows it and then reports success. The using block disposes the session on both
 * the success path and the error path.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;
    using ProtectorNet.Linking.PanelCommunicator;
    using ProtectorNet.Resources;

    using CommServer;

    [ActionCategory("Category_Panel")]
    [ActionDescription("StopSound_Name", "StopSound_Description")]
    public class StopSoundAction : ActionBase
    {
        public override ActionExpense Expense { get { return ActionExpense.Low; } }
        public override bool SupportsFail { get { return true; } }
        public override bool SupportsTimeout { get { return false; } }

        [Required]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("StopSound_PanelId_Name", "StopSound_PanelId_Description")]
        [ParameterPriority(Priority = 1, RequiresValue = true)]
        public PrimitiveActionVariable<Int32> PanelId { get; set; }

        public StopSoundAction(Dictionary<string, object> parameters) : base(parameters)
        {
            // The id starts at zero until ParseParameters applies the supplied parameters.
            PanelId = new PrimitiveActionVariable<Int32>(0);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                this.ValidateParameters(context, true);

                // The Int32 id is cast to uint for GetSession. The session is opened before the
                // firmware check, so an unsupported panel is still looked up and then released.
                using (var session = await IOC.Resolve<IPanelCommunicator>().GetSession(context.Tenant, context, (uint)this.PanelId.GetValue(context)))
                {
                    // Only ODM and TDM panels get the command. Others fail with an error
                    // result and nothing is sent.
                    if(session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM || session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM)
                    {
                        // The command carries only the session's panel id, so this action does not
                        // choose which sound to stop.
                        session.SendCommand(new StopSoundCommand(session.PanelId));
                        return ActionResult.Success();
                    }
                    else
                        return ActionResult.Error(LinkingResources.IOElevator_NotSupported_Error);
                }
            };
        }
    }
}
