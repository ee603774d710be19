/*
 * Carries the outcome of a finished panel command to event handlers (the panel, the command's
 * packet type, when it finished, and whether it succeeded, with an optional failure reason). It is
 * built only through the Success and Failure factories.
 */
using System;

namespace ProtectorNet.CommServer
{
	public class CommandCompletedEventArgs : EventArgs
	{
		public PanelSession Panel { get; private set; }
		public ServerPacketType CommandType { get; private set; }
		public DateTime CompletedOn { get; private set; }
		public bool WasSuccessful { get; private set; }
		public string FailureMessage { get; private set; }

		private CommandCompletedEventArgs(PanelSession panel, ServerCommand panelCommand, DateTime completedOn, bool wasSuccess, string failureMessage = null)
		{
			this.Panel = panel;
			// Only the command's packet type is kept, not the command itself. A null panelCommand
			// throws here.
			this.CommandType = panelCommand.PacketType;
			this.CompletedOn = completedOn;
			this.WasSuccessful = wasSuccess;
			this.FailureMessage = failureMessage;
		}

		public static CommandCompletedEventArgs Success(PanelSession panel, ServerCommand panelCommand, DateTime completedOn)
		{
			return new CommandCompletedEventArgs(panel, panelCommand, completedOn, true);
		}

		public static CommandCompletedEventArgs Failure(PanelSession panel, ServerCommand panelCommand, DateTime completedOn, string failureReason)
		{
			return new CommandCompletedEventArgs(panel, panelCommand, completedOn, false, failureReason);
		}

	}
}
