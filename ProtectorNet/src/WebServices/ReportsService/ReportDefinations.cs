/*
 * Declares the ServiceStack request types routed to the report endpoints for time zone
 * configuration, user activity, user list and user time tracking, usually as HTML and CSV
 * variants, along with their response and row types. UserListIncludes and CustomFieldQuery each
 * turn their options into a compact string with ToString and rebuild them with Parse.
 * UserTimeTrackingReport checks itself through IValidatableObject before a report is built.
 * UserTimeTrackingSqlEntry holds one in/out interval per row with user fields, while
 * UserTimeTrackingEntry holds one user with a list of intervals and a computed total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    /// <summary>
    /// The TimeZoneType property is filled from the {TimeZoneType} route segment; the HTML and CSV
    /// request classes declare the same properties and differ only in route.
    /// </summary>
    [Route("/api/Reports/DeviceConfiguration/TimeZone/{TimeZoneType}/HTML", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class TimeZoneConfigurationReportHTML : ReportBase
	{
		public List<int> PartitionIds { get; set; }
		public TimeZoneType TimeZoneType { get; set; }
	}

	[Route("/api/Reports/DeviceConfiguration/TimeZone/{TimeZoneType}/CSV", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class TimeZoneConfigurationReportCSV : ReportBase
	{
		public List<int> PartitionIds { get; set; }
		public TimeZoneType TimeZoneType { get; set; }
	}

	public class TimeZoneConfigurationReportResponse : ReportResponse<TimeZoneConfigurationItem>
	{
	}

    [Route("/api/Reports/UserActivity/HTML", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class UserActivityReportHTML : UserActivityReport {}

    [Route("/api/Reports/UserActivity/CSV", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class UserActivityReportCSV : UserActivityReport {}

    public class UserActivityReportResponse : ReportResponse<AccessHistory>
    {
    }

    /// <summary>
    /// UserListReport is routed itself, and its CSV and HTML subclasses add only their own routes,
    /// so all three bind the same properties.
    /// </summary>
    [Route("/api/Reports/UserList", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class UserListReport : ReportBase 
    {
		/// <summary>
		/// Include and CustomField are structs, so they are never null; when absent they hold
		/// defaults, with every include flag false and no field name.
		/// </summary>
		public UserListIncludes Include { get; set; }
        public List<OrderBy> OrderBy { get; set; }
		public CustomFieldQuery CustomField { get; set; }
        public int? PartitionId { get; set; }
        public int? AccessGroupId { get; set; }
        public ObjectSource? UserSource { get; set; }
    }

    [Route("/api/Reports/UserList/CSV", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class UserListReportCSV : UserListReport
    {
    }

    [Route("/api/Reports/UserList/HTML", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class UserListReportHTML : UserListReport
    {
    }

    public struct UserListIncludes
    {
        public bool IncludeCustomFields { get; set; }
        public bool IncludeAccessGroups { get; set; }
        public bool IncludePermissions { get; set; }
        public bool IncludeExpiredUsers { get; set; }
        public bool IncludeActiveUsers { get; set; }
        public bool OnlyDisabled { get; set; }

		/// <summary>
		/// Writes one letter per set flag in the order p, a, f, d. Active and expired state is
		/// written only when exactly one of them is set ("u" or "e"), so both set or neither set
		/// writes nothing. Example: permissions and custom fields with both active and expired set
		/// gives "pf".
		/// </summary>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			if (IncludePermissions)
				sb.Append("p");
			if (IncludeAccessGroups)
				sb.Append("a");
			if (IncludeCustomFields)
				sb.Append("f");
			if (OnlyDisabled)
				sb.Append("d");
			if (this.IncludeExpiredUsers && !IncludeActiveUsers)
				sb.Append("e");
			if (!this.IncludeExpiredUsers && IncludeActiveUsers)
				sb.Append("u");
			return sb.ToString();
		}

		/// <summary>
		/// Each flag is set if its letter appears anywhere in the string, so order and repeats
		/// don't matter. A null or empty string returns every flag false, including active and
		/// expired.
		/// </summary>
		public static UserListIncludes Parse(string stringData)
		{
			bool IncludeActive = false;
			bool IncludeExpired = false;
			bool IncludeAG = false;
			bool IncludeCF = false;
			bool IncludePerm = false;
			bool OnlyDisabled = false;
			if (!string.IsNullOrEmpty(stringData))
			{
				if (stringData.Contains("u"))
					IncludeActive = true;
				if (stringData.Contains("e"))
					IncludeExpired = true;
				if (stringData.Contains("a"))
					IncludeAG = true;
				if (stringData.Contains("f"))
					IncludeCF = true;
				if (stringData.Contains("p"))
					IncludePerm = true;
				if (stringData.Contains("d"))
					OnlyDisabled = true;
				// A non-empty string with neither "u" nor "e" means both active and expired users,
				// which matches how ToString leaves both out when both are set. Example: "pf"
				// parses to permissions, custom fields, active and expired all true.
				if (!IncludeActive && !IncludeExpired)
				{
					IncludeExpired = true;
					IncludeActive = true;
				}
			}
			return new UserListIncludes
			{
				IncludeActiveUsers = IncludeActive,
				IncludeCustomFields = IncludeCF,
				IncludeExpiredUsers = IncludeExpired,
				IncludeAccessGroups = IncludeAG,
				IncludePermissions = IncludePerm,
				OnlyDisabled = OnlyDisabled
			};
		}

    }

    public struct CustomFieldQuery
    {
        public CustomFieldOperator Operator { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
		public string FieldValue2 { get; set; }

        /// <summary>
        /// Markers show the kind of match: "*" for text, "~" for dates, "^" for times, and a
        /// doubled marker between two values for a range. StartsWith is written with a leading "*"
        /// and EndsWith with a trailing one, and Parse reads them back the same way. Example: field
        /// "Dept", Contains, value "Sales" gives "Dept=*Sales*". An operator with no case here
        /// gives just "Dept=".
        /// </summary>
        public override string ToString()
        {
            var retVal = FieldName + "=";
			switch(Operator)
			{
				case CustomFieldOperator.Contains:
					retVal += "*" + FieldValue + "*";
					break;
				case CustomFieldOperator.EndsWith:
					retVal += FieldValue + "*";
					break;
				case CustomFieldOperator.Equals:
					retVal += FieldValue;
					break;
				case CustomFieldOperator.StartsWith:
					retVal += "*" + FieldValue;
					break;
				case CustomFieldOperator.StartsOn:
					retVal += "~" + FieldValue;
					break;
				case CustomFieldOperator.StartsOnTime:
					retVal += "^" + FieldValue;
					break;
				case CustomFieldOperator.EndsOn:
					retVal += FieldValue + "~";
					break;
				case CustomFieldOperator.EndsOnTime:
					retVal += FieldValue + "^";
					break;
				case CustomFieldOperator.BetweenTime:
					retVal += FieldValue + "^^" + FieldValue2;
					break;
				case CustomFieldOperator.Between:
					retVal += FieldValue + "~~" + FieldValue2;
					break;
				case CustomFieldOperator.EqualsDate:
					retVal += "~" + FieldValue + "~";
					break;
				case CustomFieldOperator.EqualsTime:
					retVal += "^" + FieldValue + "^";
					break;
			}
            return retVal;
        }

        /// <summary>
        /// A null or empty string returns a default query with no field name. Only the text before
        /// the first "=" and between the first and second "=" is used, so anything after a second
        /// "=" is dropped.
        /// </summary>
        public static CustomFieldQuery Parse(string stringData)
        {
			var retval = new CustomFieldQuery();
			if (String.IsNullOrEmpty(stringData))
				return retval;
            var parts = stringData.Split('=');
            retval.FieldName = parts[0].Trim();
            if (parts.Length > 1)
            {
                var val = parts[1].Trim();
                // The order of checks matters: values marked at both ends are tested before the
                // single-end forms, so "*x*" is Contains and not StartsWith, and "~x~" is
                // EqualsDate and not StartsOn.
                if (val.StartsWith("*") && val.EndsWith("*"))
                {
                    retval.Operator = CustomFieldOperator.Contains;
                    // Math.Max keeps a lone "*" valid: it both starts and ends with "*", and
                    // Substring(1, 0) gives an empty value instead of a negative length.
                    retval.FieldValue = val.Substring(1, Math.Max(0, val.Length - 2));
                }
				else if (val.StartsWith("~") && val.EndsWith("~"))
				{
					retval.Operator = CustomFieldOperator.EqualsDate;
					retval.FieldValue = val.Substring(1, Math.Max(0, val.Length - 2));
				}
				else if (val.StartsWith("^") && val.EndsWith("^"))
				{
					retval.Operator = CustomFieldOperator.EqualsTime;
					retval.FieldValue = val.Substring(1, Math.Max(0, val.Length - 2));
				}
                else if (val.StartsWith("*"))
                {
                    retval.Operator = CustomFieldOperator.StartsWith;
                    retval.FieldValue = val.Substring(1, val.Length - 1);
                }
                else if (val.EndsWith("*"))
                {
                    retval.Operator = CustomFieldOperator.EndsWith;
                    retval.FieldValue = val.Substring(0, val.Length - 1);
                }
				else if (val.Contains("~~"))
				{
					retval.Operator = CustomFieldOperator.Between;
					retval.FieldValue = val.Substring(0, val.IndexOf('~'));
					retval.FieldValue2 = val.Substring(retval.FieldValue.Length + 2);
				}
				else if (val.Contains("^^"))
				{
					retval.Operator = CustomFieldOperator.BetweenTime;
					retval.FieldValue = val.Substring(0, val.IndexOf('^'));
					retval.FieldValue2 = val.Substring(retval.FieldValue.Length + 2);
				}
				else if (val.StartsWith("~"))
				{
					retval.Operator = CustomFieldOperator.StartsOn;
					retval.FieldValue = val.Substring(1, val.Length - 1);
				}
                else if (val.StartsWith("^"))
                {
                    retval.Operator = CustomFieldOperator.StartsOnTime;
                    retval.FieldValue = val.Substring(1, val.Length - 1);
                }
                else if (val.EndsWith("~"))
                {
                    retval.Operator = CustomFieldOperator.EndsOn;
                    retval.FieldValue = val.Substring(0, val.Length - 1);
                }
                else if (val.EndsWith("^"))
                {
                    retval.Operator = CustomFieldOperator.EndsOnTime;
                    retval.FieldValue = val.Substring(0, val.Length - 1);
                }
                else
                {
                    retval.Operator = CustomFieldOperator.Equals;
                    retval.FieldValue = val;
                }
            }
            return retval;
        }
    }

	public class UserListView
	{
		public int UserId { get; set; }
		/// <summary>
		/// Built on each read as "LastName, FirstName"; a null part becomes an empty string, so
		/// both null gives ", ".
		/// </summary>
		public string Name { get { return LastName + ", " + FirstName; } }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public DateTime? StartWorkingDate { get; set; }
		public DateTime? LastWorkingDate { get; set; }
        public bool IsMaster { get; set; }
        public bool IsSupervisor { get; set; }
        public bool IsSecurity { get; set; }
        public bool AutoOpenerEnabled { get; set; }
        public bool FirstCardInEnabled { get; set; }
        public bool CanTripleSwipe { get; set; }
        public string SiteCode { get; set; }
        public string CardNumber { get; set; }
        public string PinNumber { get; set; }
        public bool CanDisengageEmergencyAlarm { get; set; }
        public bool CardDisabled { get; set; }
        public bool UserDisabled { get; set; }
        public IEnumerable<string> AccessGroups { get; set; }
        public IEnumerable<CredentialView> Credentials { get; set; }

		public IEnumerable<CustomFieldView> CustomFields { get; set; }

		public class CustomFieldView
		{
			public string Name { get; set; }
			public string Value { get; set; }
		}

        public class CredentialView
        {
            public int Id { get; set; }
            public string CardNumber { get; set; }
            public string PinNumber { get; set; }
        }

        public string CrisisLevel { get; set; }

        public ObjectSource UserSource { get; set; }

	}

    [Route("/api/Reports/UserTimeTracking", "GET")]
    public class UserTimeTrackingReport : DateRangeReport, System.ComponentModel.DataAnnotations.IValidatableObject
    {
        [System.ComponentModel.Description("List of unique input ids.  A null or empty list implies all inputs")]
        public IList<int> InReaderIds { get; set; }

        [System.ComponentModel.Description("List of unique input ids.  A null or empty list implies all inputs")]
        public IList<int> OutReaderIds { get; set; }
        public List<OrderBy> OrderBy { get; set; }

        /// <summary>
        /// Adds every failure it finds instead of stopping at the first, and an empty result means
        /// the request passes.
        /// </summary>
        public IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            if (this.InReaderIds == null || this.InReaderIds.Count == 0)
            {
                results.Add(new System.ComponentModel.DataAnnotations.ValidationResult("No In Readers Specified"));
            }
            if (this.OutReaderIds == null || this.OutReaderIds.Count == 0)
            {
                results.Add(new System.ComponentModel.DataAnnotations.ValidationResult("No Out Readers Specified"));
            }
            if (this.InReaderIds != null && this.OutReaderIds != null)
            {
                // A result is added for each in-reader id that is also an out-reader id, so
                // several overlaps give several identical messages.
                foreach (var inReader in this.InReaderIds)
                {
                    if (OutReaderIds.Where(a => a == inReader).Any())
                    {
                        results.Add(new System.ComponentModel.DataAnnotations.ValidationResult("Conflicting In and Out Readers Specified"));
                    }
                }
            }
            // The .Value reads need both StartDate and StopDate to be set. TimeSpan.Days counts
            // whole days only, so 62 days and 23 hours passes and 63 days fails.
            if ((this.StopDate.Value-this.StartDate.Value).Days >62 )
            {
                results.Add(new System.ComponentModel.DataAnnotations.ValidationResult("A max of 62 days is allowed"));
            }
            return results;
        }
    }

    [Route("/api/Reports/UserTimeTracking/CSV", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class UserTimeTrackingReportCSV : UserTimeTrackingReport
    {
    }

    [Route("/api/Reports/UserTimeTracking/HTML", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class UserTimeTrackingReportHTML : UserTimeTrackingReport
    {
    }

    public class UserTimeTrackingReportResponse : ReportResponse<UserTimeTrackingEntry>
    {
    }

    /// <summary>
    /// Groups one user's intervals; the constructor sets Entries to an empty list, so a new entry
    /// has a Total of 0.
    /// </summary>
    public class UserTimeTrackingEntry
    {
        public int? SiteCode { get; set; }
        public int? CardNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Computed on each read by summing the Hours of all intervals in Entries; nothing is
        /// stored, so changes to Entries show up right away.
        /// </summary>
        public double Total { get { return Entries.Sum(a => a.Hours); } }
        public List<UserTimeTrackingTimeEntry> Entries { get; set; }

        public UserTimeTrackingEntry()
        {
            Entries = new List<UserTimeTrackingTimeEntry>();
        }

        public class UserTimeTrackingTimeEntry
        {
            public DateTime? InTime { get; set; }
            public DateTime? OutTime { get; set; }
            public double Hours { get; set; }
        }
    }

    /// <summary>
    /// Has the same user fields as UserTimeTrackingEntry but holds a single interval's InTime,
    /// OutTime and Hours directly, one row per interval.
    /// </summary>
    public class UserTimeTrackingSqlEntry
    {
        public int? SiteCode { get; set; }
        public int? CardNumber { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int UserId { get; set; }
        public DateTime? InTime { get; set; }
        public DateTime? OutTime { get; set; }
        public double Hours { get; set; }
    }



}
