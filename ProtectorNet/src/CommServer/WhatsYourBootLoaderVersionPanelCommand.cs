/*
 * The boot loader version reply exposes no fields here, so the factory just instantiates it.
 */
namespace ProtectorNet.CommServer
{
	public class WhatsYourBootLoaderVersionPanelCommand
	{
		private WhatsYourBootLoaderVersionPanelCommand()
		{
		}

		public static WhatsYourBootLoaderVersionPanelCommand PopulateFieldsFromData(byte[] data)
		{
			WhatsYourBootLoaderVersionPanelCommand result = new WhatsYourBootLoaderVersionPanelCommand();

			return result;
		}
	}

}
