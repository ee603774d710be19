/*
 * Turns an event reply into PanelEvent records. The data is cut into 16-byte slots, and each slot
 * becomes a timestamp in the panel site's time zone plus device and event fields. The decoded
 * events are exposed through Events.
 */
using System;
using System.Collections.Generic;

using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
	public class EventPanelCommand
	{
		const int NumberOfBytesPerEvent = 16;

		public IEnumerable<PanelEvent> Events { get; private set; }

		private EventPanelCommand()
		{
		}

		public static EventPanelCommand PopulateFieldsFromData(HardwarePanel panel, byte[] data)
		{
			EventPanelCommand result = new EventPanelCommand();

			// Empty data returns at once, and Events is then still null rather than an empty list.
			if(data.Length == 0)
			{
				return result;
			}

			// Integer division drops a trailing partial slot: 40 bytes give 2 events, and the last
			// 8 bytes are ignored.
			int numberOfEvents = data.Length/NumberOfBytesPerEvent;

			List<PanelEvent> events = new List<PanelEvent>();

			for(int eventIndex = 0; eventIndex < numberOfEvents; eventIndex++)
			{
				// Bytes 0-3 are whole seconds since 2000-01-01, read in host byte order. The
				// product is computed as a long and cannot overflow: the largest 32-bit count
				// times 10,000,000 is about 4.3e16.
				long ticks = BitConverter.ToUInt32(data, eventIndex * NumberOfBytesPerEvent)*TimeSpan.TicksPerSecond;

				TimeZoneInfo panelTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(panel.Site.TimeZone);
				var dateTimeForTickCheck = new DateTime(2000, 1, 1, 0,0,0,DateTimeKind.Unspecified).AddTicks(ticks);

				// The offset is taken at the event's own local wall-clock time, so an event in
				// daylight saving gets the daylight offset rather than the one at the 2000 base
				// date.
				DateTimeOffset eventTimeAndDate = new DateTimeOffset(2000, 1, 1, 0, 0, 0, panelTimeZone.GetUtcOffset(dateTimeForTickCheck));
				eventTimeAndDate = eventTimeAndDate.AddTicks(ticks);

				// The rest of each slot is laid out as bytes 4-7 device index, 8 device type, 9
				// event type, 10-11 extended and 12-15 additional.
				UInt32 deviceIndex = BitConverter.ToUInt32(data, eventIndex * NumberOfBytesPerEvent + 4);
				EventDeviceType eventDevice = (EventDeviceType)data[eventIndex * NumberOfBytesPerEvent + 8];
				byte eventType = data[eventIndex * NumberOfBytesPerEvent + 9];

				UInt16 extended = BitConverter.ToUInt16(data, eventIndex * NumberOfBytesPerEvent + 10);
				UInt32 additional = BitConverter.ToUInt32(data, eventIndex * NumberOfBytesPerEvent + 12);

				PanelEvent even = new PanelEvent(eventTimeAndDate, deviceIndex, eventDevice, (UInt32)eventType, extended, additional);
				events.Add(even);
			}

			result.Events = events;

			return result;
		}
	}
}
