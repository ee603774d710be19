/*
 * Decodes a panel's clock reply. Bytes 0-6 hold the year from 2000, month, day, weekday, hour,
 * minute and second, and each is forced into range. Byte 7 adds one hour when it is nonzero, so
 * data needs at least eight bytes.
 */
using System;

namespace ProtectorNet.CommServer
{
	public class WhatsYourTimePanelCommand
	{
		public DateTime PanelsTime { get; private set; }

		private WhatsYourTimePanelCommand()
		{
		}

		public static WhatsYourTimePanelCommand PopulateFieldsFromData(byte[] data)
		{
			WhatsYourTimePanelCommand result = new WhatsYourTimePanelCommand();

			int i = 0;
			int year = data[i++];

			year %= 100;
			// Each field is BCD. For example, raw 0x24 is 36; 36 % 100 = 36, and (36 >> 4) * 10 +
			// (36 & 0xf) = 20 + 4 = 24, giving the year 2024.
			year = 2000 + (byte)(((year) >> 4) * 10 + ((year) & 0xf));

			int month = data[i++];
			month %= 100;
			month = (byte)(((month) >> 4) * 10 + ((month) & 0xf));
			// Month and day are clamped, so a decoded month 0 becomes 1 and 13 becomes 12.
			if(month < 1)
				month = 1;
			if(month > 12)
				month = 12;

			int day = data[i++];
			day %= 100;
			day = (byte)(((day) >> 4) * 10 + ((day) & 0xf));
			if(day < 1)
				day = 1;

			if(day > 31)
				day = 31;

			int dayOfWeek = data[i++] % 7;

			int hour = data[i++];
			hour %= 100;
			hour = (byte)(((hour) >> 4) * 10 + ((hour) & 0xf));
			// Hour, minute and second wrap by modulo instead, so a decoded hour of 25 becomes 1.
			hour %= 24;

			int minute = data[i++];
			minute %= 100;
			minute = (byte)(((minute) >> 4) * 10 + ((minute) & 0xf));
			minute %= 60;

			int second = data[i++];
			second %= 100;
			second = (byte)(((second) >> 4) * 10 + ((second) & 0xf));
			second %= 60;

			result.PanelsTime = new DateTime(year, month, day, hour, minute, second);

			// BitConverter.ToBoolean is true for any nonzero byte at offset 7.
			if(BitConverter.ToBoolean(data, i++))
			{
				result.PanelsTime = result.PanelsTime.AddHours(1);
			}

			return result;
		}
	}

}
