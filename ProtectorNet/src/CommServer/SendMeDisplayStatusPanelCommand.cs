using System;

namespace ProtectorNet.CommServer
{
	public class SendMeDisplayStatusPanelCommand
	{
		public DateTime CurrentTime { get; private set; }
		public ushort RelayStatusFlags { get; private set; }
		public ushort RelayOverrideStatusFlags { get; private set; }
		public string LcdDisplay { get; private set; }
		public byte LEDStatus { get; set; }

		private SendMeDisplayStatusPanelCommand()
		{
		}

		public static SendMeDisplayStatusPanelCommand PopulateFieldsFromData(byte[] data)
		{
			SendMeDisplayStatusPanelCommand result = new SendMeDisplayStatusPanelCommand();

			// Layout: bytes 0-1 override flags, 2-3 relay flags, 4-35 LCD text, 36 LED status, and
			// time fields from 37 on.
			result.RelayOverrideStatusFlags = BitConverter.ToUInt16(data, 0);
			result.RelayStatusFlags = BitConverter.ToUInt16(data, 2);
			// The 32-character display is prefilled with spaces, so stopping at a zero byte leaves
			// the rest blank.
			byte[] line = new byte[32];

			{
				//Set up to full of space chars
				for(int j = 0; j < 32; j++)
				{
					line[j] = (byte)' ';
				}
				//We used to take the first 16 from panel and then the second 16 from
				//panel and pad them, but the unit seems to be getting characters and then
				//blanks sprinkled in the 16..32 position.
				//So if we have anything there first we will split the characters and
				//blank pad them.  If we don't, we will print the 16 byte lines instead of a 32 byte display.
				for(int jj = 0; jj < 16; jj++)
				{
					// A zero byte ends the first 16-character half. The second half is scanned
					// separately, starting at byte 20.
					if(data[jj + 4] == 0)
					{
						break;
					}
					line[jj] = data[jj + 4];
				}
				for(int jj = 16; jj < 32; jj++)
				{
					if(data[jj + 4] == 0)
					{
						break;
					}
					line[jj] = data[jj + 4];
				}

			}
			result.LEDStatus = data[36];

			// The display bytes are decoded as ASCII characters.
			result.LcdDisplay = System.Text.Encoding.ASCII.GetString(line, 0, line.Length);
			// One byte per field, BCD as in the panel's clock (0x24 is 24), the year counted from 2000.
			int year = 2000 + (data[37] >> 4) * 10 + (data[37] & 0xf);
			int month = (data[38] >> 4) * 10 + (data[38] & 0xf);
			int day = (data[39] >> 4) * 10 + (data[39] & 0xf);
			byte dayOfWeek = data[40];
			int hour = (data[41] >> 4) * 10 + (data[41] & 0xf);
			int minute = (data[42] >> 4) * 10 + (data[42] & 0xf);
			int second = (data[43] >> 4) * 10 + (data[43] & 0xf);
			// The last field is byte 43, so data needs at least 44 bytes.
			result.CurrentTime = new DateTime(year, month, day, hour, minute, second);

			return result;
		}
	}

}
