/*
 * Decodes a single relay override. Exactly two bytes give the relay mode and then the relay index,
 * both stored as raw bytes behind typed properties.
 */
namespace ProtectorNet.CommServer
{
	public class OverrideSingleRelayPanelCommand
	{
		private byte relayMode = 0;
		private byte relayIndex = 0;

		public RelayOverrideType RelayMode
		{
			get { return (RelayOverrideType)relayMode; }
			set { relayMode = (byte)value; }
		}

		public byte RelayIndex
		{
			get { return relayIndex; }
			set { relayIndex = value; }
		}

		private OverrideSingleRelayPanelCommand()
		{
		}

		public static OverrideSingleRelayPanelCommand PopulateFieldsFromData(byte[] data)
		{
			OverrideSingleRelayPanelCommand result = new OverrideSingleRelayPanelCommand();
			// Any other length, including empty data, leaves the mode at 0 and sets the index to
			// 99 rather than to a real relay.
			if(data.Length == 2)
			{
				result.RelayMode = (RelayOverrideType)data[0];
				result.RelayIndex = data[1];
			}
			else
			{
				//Don't auto close the correct relays.
				result.RelayIndex = 99;
			}
			return result;
		}
	}

}
