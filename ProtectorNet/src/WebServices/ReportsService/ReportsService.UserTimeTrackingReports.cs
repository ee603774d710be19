/*
 * Serves two reports: a user time tracking report, delivered as a CSV or HTML download, and an
 * input configuration report returned as an object. Both time tracking handlers check every
 * requested in and out reader id against the readers the session may report on. They then call
 * BuildUserTrackingQuery, which runs raw SQL on the tenant database to pair each IN badge event
 * with the next OUT event for the same user on the same local day. The CSV handler writes one line
 * per pairing, while the HTML handler first groups the pairings by user. The configuration handler
 * narrows the requested partitions to those the session can access before building its rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Dapper;
using ProtectorNet.Db;
using ServiceStack.Common.Web;
using ServiceStack.OrmLite;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {

        #region User Tracking Report

        [ServiceMethodDescription("Run the user time tracking report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserTimeTracking)]
        public object Get(UserTimeTrackingReportCSV request)
        {
            var session = AdminSession;

            // Must run before the reader checks and the query below read StartDate, StopDate and
            // the reader id lists.
            CorrectParamaterDates(request);
            using (var db = new MainDatabaseContext(session, -1))
            {
                // Only readers on panels in partitions the session can report on, and not
                // soft-deleted, are loaded, so any requested id outside that set counts as invalid
                // in the next step.
                var inReaders = db.Panels.FilterByPartitionAccess(session, Permissions.Reporting_UserTimeTracking).SelectMany(a => a.Readers).FilterSoftDeleted()
                    .Where(a => request.InReaderIds.Contains(a.Id)).ToList();
                // FirstOrDefault yields 0 when every requested id was found, so a nonzero value is
                // the first requested id that did not resolve; requesting 4 and 9 when only reader
                // 4 is reachable gives 9.
                int? invalidId = request.InReaderIds.Where(a => !inReaders.Select(b => b.Id).Contains(a)).FirstOrDefault();
                if (invalidId != 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult[] { new ValidationResult(String.Format("Invalid Reader Id {0} Specified", invalidId), new string[] { "InReaderIds" }) });
                }

                // Same check for the exit readers, reported against OutReaderIds so the error
                // points at the right field.
                var outReaders = db.Panels.FilterByPartitionAccess(session, Permissions.Reporting_UserTimeTracking).SelectMany(a => a.Readers).FilterSoftDeleted()
                   .Where(a => request.OutReaderIds.Contains(a.Id)).ToList();
                invalidId = request.OutReaderIds.Where(a => !outReaders.Select(b => b.Id).Contains(a)).FirstOrDefault();
                if (invalidId != 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult[] { new ValidationResult(String.Format("Invalid Reader Id {0} Specified", invalidId), new string[] { "OutReaderIds" }) });
                }

                var results = BuildUserTrackingQuery(request, session, db);

                // The report header shows the window in the request's time zone, converting the
                // request dates from UTC.
                var zone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
                // Each selector fills the header column at the same position; nullable fields
                // become empty strings, and an entry with no paired exit prints 0 in Total.
                var csv = GenerateCSVContent <UserTimeTrackingSqlEntry>(
                    "User Time Tracking Report",
                    TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, zone),
                    TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, zone),
                    zone,
                    results,
                    new string[] { "Site Code", "Card Number", "First Name", "Last Name", "Entry Time", "Exit Time", "Total" },
                    a => a.SiteCode != null ? a.SiteCode.ToString() : "",
                    a => a.CardNumber != null ? a.CardNumber.ToString() : "",
                    a => a.FirstName,
                    a => a.LastName,
                    a => a.InTime != null ? a.InTime.ToString() : "",
                    a => a.OutTime != null ? a.OutTime.ToString() : "",
                    a => a.Hours.ToString()
                    );

                var memStream = new HttpResult(csv, "application/csv");
                // The attachment disposition makes browsers download the result as Report.csv
                // instead of displaying it.
                memStream.Headers.Add("Content-Disposition", "attachment;filename=Report.csv");

                return memStream;
            }

        }


        [ServiceMethodDescription("Run the user time tracking report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserTimeTracking)]
        public object Get(UserTimeTrackingReportHTML request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            using (var db = new MainDatabaseContext(session, -1))
            {
                // Same reader validation as the CSV handler, returning the first unresolved id
                // against the field it came from.
                var inReaders = db.Panels.FilterByPartitionAccess(session, Permissions.Reporting_UserTimeTracking).SelectMany(a => a.Readers).FilterSoftDeleted()
                    .Where(a => request.InReaderIds.Contains(a.Id)).ToList();
                int? invalidId = request.InReaderIds.Where(a => !inReaders.Select(b => b.Id).Contains(a)).FirstOrDefault();
                if (invalidId != 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult[] { new ValidationResult(String.Format("Invalid Reader Id {0} Specified", invalidId), new string[] { "InReaderIds" }) });
                }

                var outReaders = db.Panels.FilterByPartitionAccess(session, Permissions.Reporting_UserTimeTracking).SelectMany(a => a.Readers).FilterSoftDeleted()
                   .Where(a => request.OutReaderIds.Contains(a.Id)).ToList();
                invalidId = request.OutReaderIds.Where(a => !outReaders.Select(b => b.Id).Contains(a)).FirstOrDefault();
                if (invalidId != 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult[] { new ValidationResult(String.Format("Invalid Reader Id {0} Specified", invalidId), new string[] { "OutReaderIds" }) });
                }

                // The rows are materialized and then grouped by user in memory. Card, site code
                // and name come from the first row of each group, so a user who badged with
                // several cards is shown with only one of them. Every IN event still becomes its
                // own entry with its exit time and hours.
                IQueryable<UserTimeTrackingEntry> results = BuildUserTrackingQuery(request, session, db)
                    .ToList().GroupBy(a => a.UserId).Select(a => new UserTimeTrackingEntry
                {
                    CardNumber = a.First().CardNumber,
                    SiteCode = a.First().SiteCode,

                    FirstName = a.First().FirstName,
                    LastName = a.First().LastName,
                    UserId = a.Key,
                    Entries = a.Select(b => new UserTimeTrackingEntry.UserTimeTrackingTimeEntry
                    {
                        Hours = b.Hours,
                        InTime = b.InTime,
                        OutTime = b.OutTime
                    }).ToList()
                }).AsQueryable();

                var htmlString = GenerateHtmlContent("User Time Tracking Report", results.ToArray());

                using (var ms = new MemoryStream())
                using (var writer = new StreamWriter(ms))
                {
                    // AutoFlush pushes each write into the memory stream at once; without it,
                    // ms.ToArray could run while the text is still held in the writer's buffer.
                    writer.AutoFlush = true;
                    writer.Write(htmlString);

                    var bytes = ms.ToArray();
                    var httpResult = new HttpResult(bytes, "application/html");
                    httpResult.Headers.Add("Content-Disposition", "attachment;filename=Report.html");
                    return httpResult;

                }
            }
        }

        /// <summary>
        /// Shared by both handlers through the base request type. It returns one row per IN event
        /// in the window, with its paired OUT time and hours. The window starts at local midnight
        /// of the start date and ends 3 ms before midnight after the stop date. That end is the
        /// last instant SQL Server datetime can hold, so the inclusive comparison covers the whole
        /// final day.
        /// </summary>
        private IEnumerable<UserTimeTrackingSqlEntry> BuildUserTrackingQuery(UserTimeTrackingReport request, IAdminSession session, MainDatabaseContext db)
        {
            using (var tenantDb = TenantDBHelpers.Open(IOC.R<IDbConnectionFactory>(true), session))
            {
                // Reader id lists are wrapped in commas so CHARINDEX matches whole ids: in readers
                // 4,12 become ,4,12, and reader 1 searches for ,1, which is not found. A reader in
                // both lists counts as IN. Events are numbered per user per local day by time, and
                // each IN joins only the next event. A second IN or a reader in neither list in
                // between leaves OutTime null and Hours 0. Hours are whole minutes over 60 rounded
                // to two places, so 08:00 to 16:45 is 525 minutes, 8.75.
                var result = tenantDb.Query<UserTimeTrackingSqlEntry>(@"

                    set @InReadersString = ',' + @InReadersString + ',';
                    set @OutReadersString = ',' + @OutReadersString + ',';

                    WITH InOutTemp (Day, LocalTime, UserId, FirstName, LastName, SiteCode, CardNumber, EntryType, RowNumber)
                      AS
                      (
	                SELECT
		                dateadd(DAY,0, datediff(day,0, LocalTime)) as Day,
		                LocalTime as Time,
		                UserId,
		                FirstName,
		                LastName,
		                SiteCode,
		                CardNumber,
		                EntryType,
		                ROW_NUMBER()OVER(Partition By dateadd(DAY,0, datediff(day,0, LocalTime)), UserId Order By LocalTime, UserId) As [Index]

	                FROM
		                (SELECT 
			                u.Id as UserId,
			                u.FirstName as FirstName,
			                u.LastName as LastName,
			                c.Id as CardId,
			                c.SiteCode as SiteCode,
			                c.CardNumber as CardNumber,
			                ag.UtcTime as UtcTime,
			                ag.LocalTime as LocalTime,
			                r.Id as ReaderId,
			                r.Name as ReaderName,
			                (case 
				                when (CHARINDEX(',' + Convert(varchar(20),r.Id) + ',', @InReadersString) > 0) then 'IN' 
				                when (CHARINDEX(',' + Convert(varchar(20),r.Id) + ',', @OutReadersString) > 0) then 'OUT'
				                else null end) as EntryType

		                FROM
			                (SELECT 
				                SourceId AS Readerid,
				                Actor1Id AS UserId,
				                Actor3Id as CardId,
				                PartitionId,
				                Convert(datetime2, LocalTime) AS LocalTime,
				                Convert(datetime2, UtcTime) AS UtcTime

			                FROM 
				                Notifications AS n
	
			                WHERE NotificationIdentifier = 503 or NotificationIdentifier = 508 and
				                LocalTime >= @StartTime and LocalTime <= @EndTime) AS ag INNER JOIN
			                Users AS u ON u.Id = ag.UserId LEFT JOIN
			                Cards AS c ON c.Id = ag.CardId INNER JOIN
			                Readers AS r ON r.Id = ag.ReaderId

		                WHERE LocalTime >= @StartTime and LocalTime <= @EndTime) as iq
                      )

                        SELECT 
                          io1.Day,
                          io1.LocalTime as InTime,
                          io1.UserId,
                          io1.FirstName,
                          io1.LastName,
                          io1.SiteCode,
                          io1.CardNumber,
                          io2.LocalTime as OutTime,
                          case when io2.LocalTime is null then 0 else Round(Convert(decimal, DateDiff(MINUTE,io1.LocalTime, io2.LocalTime)) / 60, 2) end as Hours
                        FROM
	                        InOutTemp as io1 LEFT JOIN
	                        InOutTemp as io2 ON io1.UserId = io2.UserId AND 
						                         io1.RowNumber + 1 = io2.RowNumber AND 
						                         io2.LocalTime > io1.LocalTime AND 
						                         io1.EntryType = 'IN' AND 
						                         io2.EntryType = 'OUT' AND 
						                         dateadd(DAY,0, datediff(day,0, io1.LocalTime)) = dateadd(DAY,0, datediff(day,0, io2.LocalTime))

                        WHERE io1.EntryType = 'IN'
                        ORDER By UserId, Day",
                      new
                      {
                          StartTime = TimeZoneInfo.ConvertTime(request.StartDate.Value, SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone)).Date,
                          EndTime = TimeZoneInfo.ConvertTime(request.StopDate.Value, SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone)).Date.AddDays(1).AddMilliseconds(-3),
                          InReadersString = String.Join(",", request.InReaderIds),
                          OutReadersString = String.Join(",", request.OutReaderIds)
                      }, null);
                // Dapper buffers rows by default, so the returned sequence stays readable after
                // the tenant connection is disposed.
                return result;
            }
        }
        #endregion

        #region Input Configuration report

        [ServiceMethodDescription("Run the input configuration report returning a json result set")]
        [ServiceReturnType(typeof(InputConfigurationResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(InputConfigurationReport request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session, -1))
            {
                var partIds = request.PartitionIds;


                // Requested ids outside the session's accessible partitions are dropped here
                // without an error.
                var partitions = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_Configuration).Where(a => partIds.Contains(a.Id)).ToList();
                // The request fails only when none of the requested partitions remain; a partly
                // accessible list proceeds with the accessible ones.
                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult[] { new ValidationResult("Invalid Partition(s) specified") });
                }

                var results = BuildInputConfigurationQuery(db, partitions, request, session);

                // Rows are sorted by site, then panel, then input index before being returned.
                return new InputConfigurationResponse
                {
                    Results = results.OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.InputIndex).ToList()
                };
            }
        }
        #endregion
    }
}
