/*
 * Plays a chosen built-in sound on one panel. The execution validates parameters and opens a
 * session by panel id. It sends a PlaySoundCommand with the chosen PanelSounds value only when the
 * panel's firmware device type is ODM or TDM. Any other type gets an error result and no command
 * is sent. The using block disposes the session on both paths.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;
    using ProtectorNet.Linking.PanelCommunicator;
    using CommServer;
    using ProtectorNet.Resources;

    [ActionCategory("Category_Panel")]
    [ActionDescription("PlaySound_Name", "PlaySound_Description")]
    public class PlaySoundAction : ActionBase
    {
        public override ActionExpense Expense { get { return ActionExpense.Low; } }
        public override bool SupportsFail { get { return true; } }
        public override bool SupportsTimeout { get { return false; } }

        [Required]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("PlaySound_PanelId_Name", "PlaySound_PanelId_Description")]
        [ParameterPriority(Priority = 1, RequiresValue = true)]
        public PrimitiveActionVariable<Int32> PanelId { get; set; }

        [Required]
        [SupportsBinding]
        [ActionDescription("PlaySound_PanelSound_Name", "PlaySound_PanelSound_Description")]
        [ParameterPriority(Priority = 2, RequiresValue = true)]
        public PrimitiveActionVariable<PanelSounds> PanelSound { get; set; }

        public PlaySoundAction(Dictionary<string, object> parameters) : base(parameters)
        {
            PanelId = new PrimitiveActionVariable<Int32>(0);
            // Sound_Intro is the starting value until ParseParameters applies any supplied sound.
            PanelSound = new PrimitiveActionVariable<PanelSounds>(PanelSounds.Sound_Intro);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                this.ValidateParameters(context, true);

                // The Int32 panel id is cast to uint for the lookup. The session is opened before
                // the firmware check, so an unsupported panel is still looked up and then
                // released.
                using (var session = await IOC.Resolve<IPanelCommunicator>().GetSession(context.Tenant, context, (uint)this.PanelId.GetValue(context)))
                {
                    // The check reads the model reported by the open session, so it uses what the
                    // panel reports at run time rather than anything in the action's parameters.
                    if (session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM || session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM)
                    {
                        session.SendCommand(new PlaySoundCommand(session.PanelId, this.PanelSound.GetValue(context)));
                        return ActionResult.Success();
                    }
                    else
                        return ActionResult.Error(LinkingResources.IOElevator_NotSupported_Error);
                }
            };
        }
    }
}
