/*
 * Applies a crisis level to one door by overriding the door's state on its panel, or releases the
 * override when the crisis level id is zero or less. The execution looks up the crisis level and
 * then the door through ILinkingDataManager. If either is not found, it returns an error result
 * that names the missing id. It then opens a session by the door's panel MAC address and picks the
 * command by the session's format: OverrideDoorCommand for new-format panels and
 * OverrideODMDoorCommand otherwise. DoorId is inherited from DoorActionBase.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;
    using ProtectorNet.Linking.Server;
    using ProtectorNet.Linking.PanelCommunicator;
    using CommServer;
    using Resources;
    using ProtectorNet.Db;

    [ActionDescription("DoorCrisisLevel_Name", "DoorCrisisLevel_Description")]
    public class DoorCrisisLevelAction : DoorActionBase
    {
        public override ActionExpense Expense { get { return ActionExpense.Low; } }
        public override bool SupportsFail { get { return true; } }
        public override bool SupportsTimeout { get { return false; } }

        [SupportsBinding]
        [Required]
        [ParameterPriority(Priority = 1, RequiresValue = true)]
        [UIHints("foreignkey")]
        [ActionDescription("DoorCrisisLevel_CrisisLevelId_Name", "DoorCrisisLevel_CrisisLevelId_Description")]
        public PrimitiveActionVariable<Int32> CrisisLevelId { get; set; }

        public DoorCrisisLevelAction(Dictionary<String, Object> parameters) : base(parameters)
        {
            CrisisLevelId = new PrimitiveActionVariable<Int32>(0);
            ParseParameters(parameters);
        }
        
        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                this.ValidateParameters(context, true);

                // The lookup runs for every id, including zero, so a release request still needs
                // FindCrisisLevel to return a level for that id before any command is sent.
                SecurityLevel crisisLevel = await IOC.R<ILinkingDataManager>().FindCrisisLevel(context, CrisisLevelId.GetValue(context));
                if (crisisLevel == null)
                    return ActionResult.Error(new Exception(String.Format(LinkingResources.Error_CrisisLevelNotFoundFormat, this.CrisisLevelId.GetValue(context))));

                DeviceAssociationInfo door = await IOC.R<ILinkingDataManager>().FindDoor(context, DoorId.GetValue(context));
                if (door == null)
                    return ActionResult.Error(new Exception(String.Format(LinkingResources.Error_DoorNotFoundFormat, this.DoorId.GetValue(context))));

                //update panel
                UInt32[] deviceThreats = new UInt32[8] { 255, 255, 255, 255, 255, 255, 255, 255 };
                deviceThreats[door.DeviceIndex] = (Byte)crisisLevel.Level;

                // The session is found by the door's panel MAC address, not by a numeric panel id.
                using (var session = await IOC.Resolve<IPanelCommunicator>().GetSession(context.Tenant, context, door.PanelMacAddress))
                {
                    if (session.IsNewFormat)
                    {
                        if (CrisisLevelId.GetValue(context) > 0)
                        {
                            // An id above zero sets the door, addressed by its device index, to
                            // the crisis level's DoorState through the endless override command.
                            var overrideDoorCommand = OverrideDoorCommand.CreateEndlessOverrideCommand(session.PanelId, crisisLevel.DoorState, new Int32[] { door.DeviceIndex });
                            session.SendCommand(overrideDoorCommand);

                        }
                        else
                        {
                            // Zero or a negative id sends the resume command for the same device
                            // index.
                            var resumedDoorCommand = OverrideDoorCommand.CreateResumeCommand(session.PanelId, new Int32[] { door.DeviceIndex });
                            session.SendCommand(resumedDoorCommand);
                        }
                    }
                    else
                    {
                        if (CrisisLevelId.GetValue(context) > 0)
                        {
                            // The older command form takes the panel id, the door's device index,
                            // the level's DoorState and false.
                            session.SendCommand(new OverrideODMDoorCommand(session.PanelId, door.DeviceIndex, crisisLevel.DoorState, false));
                        }
                        else
                        {
                            // With only the panel id and device index, the older command form is
                            // used for the release case.
                            session.SendCommand(new OverrideODMDoorCommand(session.PanelId, door.DeviceIndex));
                        }
                    }

                    // No reply from SendCommand is checked, so success is reported once the
                    // command has been handed to the session.
                    return ActionResult.Success();
                }
            };
        }
    }
}
