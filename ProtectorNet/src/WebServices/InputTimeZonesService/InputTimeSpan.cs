/*
 * Describes one span within an input time zone, as sent by clients. The service copies StartTime,
 * StopTime, Mode and DayOfWeek field by field into the database span type when it adds a zone or
 * replaces a zone's spans.
 */
using System.ComponentModel;
using System;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
	public class InputTimeSpan
	{
		[Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)"), Required]
		public int StartTime { get; set; }

		[Description("End time of the time span"), Required]
		public int StopTime { get; set; }

		[Description("Operating mode of the time span"), Required]
		public InputTimeZoneMode Mode { get; set; }

		[Description("Day of the week the time span applies to"), Required]
		public DayOfWeek DayOfWeek { get; set; }
    }
}
