/*
 * Parses a security-level reply. The first eight bytes become Levels entries keyed 0 through 7, so
 * data needs at least eight bytes. Any bytes after the eighth are ignored.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
	public class HeresYourNewSecurityLevelPanelCommand
	{
		public Dictionary<uint, uint> Levels { get; set; }

		private HeresYourNewSecurityLevelPanelCommand()
		{
		}

		public static HeresYourNewSecurityLevelPanelCommand PopulateFieldsFromData(byte[] data)
		{
			HeresYourNewSecurityLevelPanelCommand result = new HeresYourNewSecurityLevelPanelCommand();
			result.Levels = new Dictionary<uint, uint>();

			for(Byte i = 0; i < 8; ++i)
			{
				result.Levels.Add(i, data[i]);
			}

			return result;
		}
	}

}
