/*
 * Describes a muster report query as a ServiceStack request object reachable by GET on either
 * route. The site, start date, time zone, area list and custom-field filter arrive as request
 * properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ServiceStack.ServiceHost;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.ReportsService
{
	[Route("/api/Reports/Muster", "GET")]
	[Route("/api/Reports/Muster/{ReportType}", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class MusterReport : ReportBase
	{
		[Required]
		[DisplayName("Site Id")]
		[Description("Unique site id")]
		public int SiteId { get; set; }

		/// <summary>
		/// The nullable type lets a missing value stay null, so the Required check can detect it
		/// instead of seeing a default date.
		/// </summary>
		[DisplayName("Start Date")]
		[Required]
		[Description("Report Start Date")]
		public System.DateTime? StartDate { get; set; }

		[Required]
		[DisplayName("Time Zone")]
		[Description("Timezone of the Start/End Dates")]
		public string TimeZone { get; set; }

		[Description("List of unique area number Ids. A null or empty list implies all areas")]
		public IList<int> AreaIds { get; set; }

		[DisplayName("Custom Fields")]
		[Description("Filter muster report by custom field")]
		public CustomFieldQuery CustomField { get; set; }
	}
}
