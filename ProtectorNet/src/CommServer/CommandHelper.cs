/*
 * Turns a relay override request into one panel command per output index. The command class is
 * chosen from the override type, the panel's firmware device type and whether the session uses the
 * new format. IO64 and ELEVATOR64 panels and new-format sessions get IO relay commands, and other
 * panels get ODM relay commands that carry the override type itself. The returned array keeps the
 * order of the indexes.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.CommServer
{
    static class CommandHelper
    {
        /// <summary>
        /// An empty index list yields an empty array. Each index is cast to byte, so 256 becomes 0
        /// and 300 becomes 44.
        /// </summary>
        internal static ICommand[] OverrideOutput(IPanelSession session, RelayOverrideType overrideType, params int[] outputIndexs)
        {
            List<ICommand> commands = new List<ICommand>();
            foreach (int output in outputIndexs)
            {
                // Every type except ResumeLastSchedule is handled in this branch;
                // ResumeLastSchedule goes to the device checks further down.
                if (overrideType != RelayOverrideType.ResumeLastSchedule)
                {
                    if (session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 ||
                        session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64 ||
                        session.IsNewFormat)
                    {
                        // ResumeLastState maps to ResumeIORelayCommand, Toggle to a toggle
                        // override, Activate to On, and any other type to Off.
                        if (overrideType == RelayOverrideType.ResumeLastState)
                        {
                            commands.Add(new ResumeIORelayCommand(session, (byte)output));
                        }
                        else if (overrideType == RelayOverrideType.Toggle)
                        {
                            // The last argument is false for IO64 and ELEVATOR64 and true
                            // otherwise, which in this branch means a new-format session on
                            // another device type.
                            commands.Add(new OverrideIORelayCommand(
                                                session,
                                                NewRelayOverrideModes.Toggle,
                                                (byte)output,
                                                (session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 ||
                                                 session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64 ? false : true)));

                        }
                        else
                        {
                            commands.Add(new OverrideIORelayCommand(
                                            session,
                                            overrideType == RelayOverrideType.Activate ?
                                                NewRelayOverrideModes.On :
                                                NewRelayOverrideModes.Off,
                                            (byte)output,
                                            session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 ||
                                            session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64 ? false : true));
                        }
                    }
                    else
                    {
                        // Panels that are neither IO64, ELEVATOR64 nor new format get the override
                        // type passed unchanged to OverrideODMRelayCommand.
                        commands.Add(new OverrideODMRelayCommand(session.PanelId, overrideType, (byte)output));
                    }
                }
                else if (session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 ||
                            session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64)
                {
                    // The device here is IO64 or ELEVATOR64, so the flag passed to
                    // ResetIORelayCommand evaluates to false, and the single output goes in a
                    // one-byte array.
                    if (overrideType == RelayOverrideType.ResumeLastSchedule)
                    {
                        commands.Add(new ResetIORelayCommand(
                                        session,
                                        (session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 ||
                                            session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64 ? false : true),
                                        new byte[] { (byte)output }));
                    }
                }
                else if (session.IsNewFormat)
                {
                    // New-format sessions on other devices resume the schedule with the same
                    // command that ResumeLastState uses above.
                    commands.Add(new ResumeIORelayCommand(session, (byte)output));
                }
                else
                {
                    commands.Add(new OverrideODMRelayCommand(session.PanelId, RelayOverrideType.ResumeLastSchedule, (byte)output));
                }
            }
            return commands.ToArray();
        }
    }
}
