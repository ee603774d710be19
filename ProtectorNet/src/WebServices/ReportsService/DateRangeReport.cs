using System;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.ReportsService
{
	/// <summary>
	/// Base report class for a simple date range
	/// </summary>
	public abstract class DateRangeReport : ReportBase
    {
		/// <summary>
		/// Constructor that initializes the time zone using the local time zone on the machine
		/// </summary>
		public DateRangeReport()
		{
			// TimeZone defaults to the server's local standard-time name, for example "Eastern
			// Standard Time", so a request that omits it still passes Required. A value sent by
			// the client replaces it after construction.
			TimeZone = System.TimeZoneInfo.Local.StandardName;
		}

		/// <summary>
		/// The report start date/time.
		/// </summary>
		[DataMember]
		[DisplayName("Start Date")]
		[Required]
		[Description("Report Start Date")]
		public DateTime? StartDate { get; set; }

		/// <summary>
		/// The report stop date/time.
		/// </summary>
		[DataMember]
		[DisplayName("Stop Date")]
		[Required]
		[Description("Report End Date")]
		public DateTime? StopDate { get; set; }

		/// <summary>
		/// The timezone for the date/time interval (encapsulated in the StartDate and StopDate fields).
		/// </summary>
		[DataMember]
		[Required]
		[DisplayName("Time Zone")]
		[Description("Timezone of the Start/End Dates")]
		public string TimeZone { get; set; }
    }
}
