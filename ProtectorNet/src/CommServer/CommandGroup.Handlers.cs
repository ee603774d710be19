/*
 * Three private handlers forward a command's complete, failed and successful events to the group
 * events of the same name, handing on the same args object.
 */
using System;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Passes each command's events on to the group's listeners, with the command as sender.
    /// </summary>
    public partial class CommandGroup
    {
        private void Command_CommandComplete(object sender, CommandCompleteEventArgs e)
        {
            // Reading the delegate into a local first means a listener removed on another thread
            // between the null check and the call cannot cause a null invocation.
            var handler = CommandComplete;
            // With no listeners attached, the event is dropped without error.
            if (handler != null)
                handler(sender, e);
        }

        private void Command_CommandFailed(object sender, CommandFailedEventArgs2 e)
        {
            var handler = CommandFailed;
            if (handler != null)
                handler(sender, e);
        }

        private void Command_CommandSuccessful(object sender, CommandSuccessfulEventArgs e)
        {
            var handler = CommandSuccessful;
            if (handler != null)
                handler(sender, e);
        }
    }
}
