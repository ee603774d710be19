/*
 * Maps each reply byte to a door security level keyed by its position from 0. Four bytes give
 * doors 0 to 3, and empty data gives an empty dictionary.
 */
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
	public class WhatsYourDoorSecurityLevelsPanelCommand
	{
		public Dictionary<int, int> Results { get; private set; }

		private WhatsYourDoorSecurityLevelsPanelCommand()
		{
		}

		public static WhatsYourDoorSecurityLevelsPanelCommand PopulateFieldsFromData(byte[] data)
		{
			WhatsYourDoorSecurityLevelsPanelCommand result = new WhatsYourDoorSecurityLevelsPanelCommand();

			result.Results = new Dictionary<int, int>();
			
			int doorIndex = 0;
			foreach(byte doorLevel in data)
			{
				result.Results.Add(doorIndex, doorLevel);	
				doorIndex++;
			}
			
			return result;
		}
	}
}
