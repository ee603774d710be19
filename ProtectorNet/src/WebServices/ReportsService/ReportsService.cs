using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ServiceStack.Common.Web;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;

namespace ProtectorNet.WebServices.ReportsService
{
	[AuthenticateAttribute]
	[ServiceDescription("Reports Service", "View and run reports")]
	public partial class ReportsService : HCServiceBase
	{
		private IEnumerable<NotificationType> accessNotificationTypes;
		private IEnumerable<NotificationType> inputNotificationTypes;
		private IEnumerable<NotificationType> outputNotificationTypes;
		private IEnumerable<NotificationType> elevatorNotificationTypes;
		private IEnumerable<NotificationType> actionPlanNotificationTypes;
	
		public ReportsService()
		{
			// Each list is built once per service instance by reflecting over the NotificationType
			// enum fields and keeping those that carry the given marker attribute. A value can
			// appear in more than one list when it carries several attributes.
			accessNotificationTypes = Enum.GetValues(typeof(NotificationType))
				.Cast<NotificationType>()
				.Where(ev => typeof(NotificationType).GetField(ev.ToString()).GetCustomAttributes(typeof(AccessHistoryNotificationAttribute), true).Count() > 0)
				.ToList();

			inputNotificationTypes = Enum.GetValues(typeof(NotificationType))
					.Cast<NotificationType>()
					.Where(ev => typeof(NotificationType).GetField(ev.ToString()).GetCustomAttributes(typeof(InputNotificationAttribute), true).Count() > 0)
					.ToList();

			outputNotificationTypes = Enum.GetValues(typeof(NotificationType))
					.Cast<NotificationType>()
					.Where(ev => typeof(NotificationType).GetField(ev.ToString()).GetCustomAttributes(typeof(OutputNotificationAttribute), true).Count() > 0)
					.ToList();

			elevatorNotificationTypes = Enum.GetValues(typeof(NotificationType))
					.Cast<NotificationType>()
					.Where(ev => typeof(NotificationType).GetField(ev.ToString()).GetCustomAttributes(typeof(AccessHistoryNotificationAttribute), true).Count() > 0)
					.ToList();
	
			actionPlanNotificationTypes = Enum.GetValues(typeof(NotificationType))
			.Cast<NotificationType>()
			.Where(ev => typeof(NotificationType).GetField(ev.ToString()).GetCustomAttributes(typeof(ActionPlanNotificationAttribute), true).Count() > 0)
			.ToList();
		
		}

		#region Notification Reports
		/// <summary>
		/// Runs a Notifications History Report and returns a serialized JSON array containing the available notification data that matches the criteria specified in the request
		/// </summary>
		/// <param name="request">NotificationReport DTO defining what notifications to select from the history</param>
		/// <returns>
		/// Serialized NotificationReportResponse Object that includes
		///		- CurrentPage
		///		- PageSize
		///		- TotalPages
		///		- Results
		///			- A JSON Array of notifications matching the search parameters specified by the request parameter
		/// </returns>
		[RequiresSysAdmin]
		[ServiceMethodDescription("Run the general notifications report returning a json result set")]
		[ServiceReturnType(typeof(NotificationReportResponse))]
		public object Get(NotificationReport request)
		{
			IAdminSession adminSession = AdminSession;

			// Runs before any query because the date filter below reads StartDate and StopDate
			// directly. Later code also calls .Value on them, which assumes this step has filled
			// them in.
			CorrectParamaterDates(request);

			// The context is created from the admin session, and the notification query builder
			// also receives that session.
			using (var context = new MainDatabaseContext(adminSession))
			{
				// Query the results based on the biew applied within the constructor.
				var results = BuildNotificationQuery(request, adminSession, context)
					.Where(a => a.UtcTime >= request.StartDate && a.UtcTime <= request.StopDate);

				// Calculate Total number of pages to show based on the number of results and the specified page size

				int count = results.Count();
				int totalpages = 0;
				if (count > 0)
				{
					// Rounds up so a partial last page still counts; for example 45 matches at a
					// page size of 20 gives 3 pages. When nothing matches, the count stays 0
					// rather than 1.
					totalpages = (int)Math.Ceiling((double)count / (double)request.PageSize);
				}

				// Skip and Take the necessary amount of results
				results = results.Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

				// CurrentPage and PageSize are echoed from the request so the client can match the
				// page it received against the page it asked for.
				return new NotificationReportResponse()
				{
					TotalPages = totalpages,
					CurrentPage = request.CurrentPage,
					PageSize = request.PageSize,
					Results = results.ToList()
				};
			}
		}

		/// <summary>
		/// Runs a Notifications History Report and returns a serialized CSV array containing the available notification data that matches the criteria specified in the request
		/// </summary>
		/// <param name="request">NotificationReport DTO defining what notifications to select from the history</param>
		/// <returns>
		/// Serialized CSV byte array
		/// </returns>
		[ServiceMethodDescription("Run the general notifications report returning a csv result set")]
		[ServiceReturnType(typeof(HttpResult))]
		[RequiresSysAdmin]
		public object Get(NotificationReportCSV request)
		{
			IAdminSession adminSession = AdminSession;
			// Resolved by standard name before the dates are corrected. It is used both for the
			// header range and for every row's displayed time, so all times in the file share one
			// zone.
			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
			CorrectParamaterDates(request);

			using (var context = new MainDatabaseContext(adminSession))
			{
				var tmp = ((System.Data.Entity.Infrastructure.IObjectContextAdapter)context).ObjectContext;

				// Query the results based on the biew applied within the constructor.
				var results = BuildNotificationQuery(request, adminSession, context)
					.Where(a => a.UtcTime >= request.StartDate && a.UtcTime <= request.StopDate);

				// The column titles are paired by position with the value expressions below, so
				// both arrays must keep the same length and order.
				string[] columns = new string[] { 
					"Time",
					"Event",
					"Message"
				};

				Expression<Func<DBNotification, string>>[] values = new Expression<Func<DBNotification, string>>[] { 
					a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt"),
					a => a.EventDescription,
					a => a.Message
				};
				
				return new HttpResult(
						GenerateCSVContent<DBNotification>("Notification Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, results, columns, values),
						"application/csv")
				{
					Headers = 
					{ 
						{
							"Content-Disposition", "attachment;filename=Report.csv"
						}
					}
				};
			}
		}

		/// <summary>
		/// Runs a Notifications History Report and returns a serialized HTML document containing the available notification data that matches the criteria specified in the request
		/// </summary>
		/// <param name="request">NotificationReport DTO defining what notifications to select from the history</param>
		/// <returns>
		/// Serialized IO Byte Array 
		/// </returns>
		[RequiresSysAdmin]
		[ServiceMethodDescription("Run the general notifications report returning a html result set")]
		[ServiceReturnType(typeof(HttpResult))]
		public object Get(NotificationReportHTML request)
		{
			IAdminSession adminSession = AdminSession;
			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
			CorrectParamaterDates(request);

			using (var context = new MainDatabaseContext(adminSession))
			{

				// Query the results based on the biew applied within the constructor.
				var results = BuildNotificationQuery(request, adminSession, context)
					.Where(a => a.UtcTime >= request.StartDate && a.UtcTime <= request.StopDate);

				string[] columns = new string[] { 
					"Time",
					"Event",
					"Message"
				};

				Expression<Func<DBNotification, string>>[] values = new Expression<Func<DBNotification, string>>[] { 
					a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt"),
					a => a.EventDescription,
					a => a.Message
				};

				var content = GenerateHtmlContent<DBNotification>("Notification Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, results, columns, values);

				using (var memStream = new MemoryStream())
				{
					using (var strWriter = new StreamWriter(memStream))
					{
						// AutoFlush pushes the written text into the memory stream right away.
						// Without it, ToArray would be taken before the writer's buffer was
						// flushed and could return incomplete content.
						strWriter.AutoFlush = true;
						strWriter.Write(content);
						// The bytes are copied out with ToArray while both streams are still open,
						// so disposing them afterwards does not affect the response.
						return new HttpResult(
								 memStream.ToArray(), "application/html"
							 )
							 {
								 Headers = 
								 { 
									 {
										 "Content-Disposition", "attachment;filename=Report.html"
									 }
								 }
							 };
					}
				}
			}
		}
		#endregion

		#region Muster Reports

		/// <summary>
		/// Generates a Muster Report for the given Areas within a Site and returns a detalied response containing the messages that match the query requirements 
		/// </summary>
		/// <param name="request">Muster Report DTO defining the parameters to query the information from the database for</param>
		/// <returns></returns>
		[ServiceMethodDescription("Run the must report query returning a json result set")]
		[ServiceReturnType(typeof(MusterReportDetailedResponse))]
		[RequiresAccessToAnyPartition(Permissions.Reporting_APB)]
		public object Get(MusterReport request)
		{
			IAdminSession adminSession = AdminSession;

			CorrectParamaterDates(request);

			using (var db = new MainDatabaseContext(adminSession))
			{
				// Scopes areas to the caller's customer, to non-deleted partitions, to sites the
				// administrator can report on under Reporting_APB, and then to the one requested
				// site. A site outside those scopes yields no areas rather than an error.
				var areas = db.Partitions.BindCustomer(adminSession.CustomerId)
									.FilterSoftDeleted()
									.SelectMany(a => a.Sites)
									.FilterByPartitionAccess(adminSession, Permissions.Reporting_APB)
									.Where(a => a.Id == request.SiteId)
									.SelectMany(a => a.Areas);

				// A null or empty AreaIds means every permitted area in the site. Requested ids
				// outside the permitted set are dropped silently by the intersection instead of
				// being rejected.
				if (request.AreaIds != null && request.AreaIds.Count > 0)
				{
					areas = areas.Where(a => request.AreaIds.Contains(a.Id));
				}

				var areaids = areas.Select(a => a.Id).ToList();

				// Reached when the site is inaccessible or none of the requested areas belong to
				// it. Stopping here keeps the muster query from running with an empty area list.
				if (areaids.Count == 0)
				{
					return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("No areas selected or areas available to run muster report on"));
				}

				var results = BuildMusterQuery(request, adminSession, db, areaids);

				// The muster report is not paged, so the paging fields are set to -1 and every
				// matching row is returned in one list.
				return new MusterReportDetailedResponse()
				{
					TotalPages = -1,
					CurrentPage = -1,
					PageSize = -1,
					Results = results.OrderBy(a => a.AreaName).ThenBy(a => a.LastName).ThenBy(a => a.FirstName).ToList()
				};
			}
		}

		/// <summary>
		/// Generates a Muster Report for the given Areas within a Site and returns a csv response for the results
		/// </summary>
		/// <param name="request">Muster Report CSV DTO defining the parameters to query the information from the database for</param>
		/// <returns></returns>
		[ServiceMethodDescription("Run the must report query returning a json result set")]
		[ServiceReturnType(typeof(HttpResult))]
		[RequiresAccessToAnyPartition(Permissions.Reporting_APB)]
		public object Get(MusterReportCSV request)
		{
			IAdminSession adminSession = AdminSession;
			CorrectParamaterDates(request);

			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

			using (var db = new MainDatabaseContext(adminSession))
			{
				var areas = db.Partitions.BindCustomer(adminSession.CustomerId)
									.FilterSoftDeleted()
									.SelectMany(a => a.Sites)
									.FilterByPartitionAccess(adminSession, Permissions.Reporting_APB)
									.Where(a => a.Id == request.SiteId)
									.SelectMany(a => a.Areas);

				if (request.AreaIds != null && request.AreaIds.Count > 0)
				{
					areas = areas.Where(a => request.AreaIds.Contains(a.Id));
				}

				var areaids = areas.Select(a => a.Id).ToList();

				if (areaids.Count == 0)
				{
					return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("No areas selected or areas available to run muster report on"));
				}

				var results = BuildMusterQuery(request, adminSession, db, areaids);

				string[] columns = new string[] { 
					"Area Name",
					"User First Name",
					"User Last Name",
					"Reader Name",
					"Last Activity" 
				};

				Expression<Func<MusterReportDetailedResponse.MusterReportEntry, string>>[] values = new Expression<Func<MusterReportDetailedResponse.MusterReportEntry, string>>[] 
				{ 
					a => a.AreaName,
					a => a.FirstName,
					a => a.LastName,
					a => a.ReaderName, 
					a => TimeZoneInfo.ConvertTime(a.LastActivity, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")
				};

				return new HttpResult(
						GenerateCSVContent<MusterReportDetailedResponse.MusterReportEntry>("Muster Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), null, tzInfo, results.OrderBy(a => a.AreaName).ThenBy(a => a.LastName).ThenBy(a => a.FirstName).ToList(), columns, values),
						"application/csv")
				{
					Headers = 
					{ 
						{
							"Content-Disposition", "attachment;filename=Report.csv"
						}
					}
				};
			}
		}

		/// <summary>
		/// Generates a Muster Report for the given Areas within a Site and returns a HTML response for the results
		/// </summary>
		/// <param name="request">Muster Report HTML DTO defining the parameters to query the information from the database for</param>
		/// <returns></returns>
		[ServiceMethodDescription("Run the must report query returning a json result set")]
		[ServiceReturnType(typeof(HttpResult))]
		[RequiresAccessToAnyPartition(Permissions.Reporting_APB)]
		public object Get(MusterReportHTML request)
		{
			IAdminSession adminSession = AdminSession;

			CorrectParamaterDates(request);

			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

			using (var db = new MainDatabaseContext(adminSession))
			{
				var areas = db.Partitions.BindCustomer(adminSession.CustomerId)
									.FilterSoftDeleted()
									.SelectMany(a => a.Sites)
									.FilterByPartitionAccess(adminSession, Permissions.Reporting_APB)
									.Where(a => a.Id == request.SiteId)
									.SelectMany(a => a.Areas);

				if (request.AreaIds != null && request.AreaIds.Count > 0)
				{
					areas = areas.Where(a => request.AreaIds.Contains(a.Id));
				}

				var areaids = areas.Select(a => a.Id).ToList();

				if (areaids.Count == 0)
				{
					return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("No areas selected or areas available to run muster report on"));
				}

				var results = BuildMusterQuery(request, adminSession, db, areaids);

				string[] columns = new string[] { 
					"Area Name",
					"User First Name",
					"User Last Name",
					"Reader Name",
					"Last Activity" 
				};

				Expression<Func<MusterReportDetailedResponse.MusterReportEntry, string>>[] values = new Expression<Func<MusterReportDetailedResponse.MusterReportEntry, string>>[] 
				{ 
					a => a.AreaName,
					a => a.FirstName,
					a => a.LastName,
					a => a.ReaderName, 
					a => TimeZoneInfo.ConvertTime(a.LastActivity, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")
				};

				var content = GenerateHtmlContent<MusterReportDetailedResponse.MusterReportEntry>("Muster Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), null, tzInfo, results.OrderBy(a => a.AreaName).ThenBy(a => a.LastName).ThenBy(a => a.FirstName).ToList(), columns, values);

				using (var memStream = new MemoryStream())
				{
					using (var strWriter = new StreamWriter(memStream))
					{
						strWriter.AutoFlush = true;
						strWriter.Write(content);
						return new HttpResult(
								 memStream.ToArray(), "application/html"
							 )
						{
							Headers = 
							 { 
								 {
									 "Content-Disposition", "attachment;filename=Report.html"
								 }
							 }
						};
					}
				}
			}
		}
		#endregion

		#region Elevator Report

		/// <summary>
		/// Runs a Elevator Configuration Report and returns a serialized JSON array containing the available elevator configuration data that matches the criteria specified in the request
		/// </summary>
		/// <param name="request">ElevatorReport DTO defining what elevator configurations for the user and return as part of the report results</param>
		/// <returns>
		/// Serialized ElevatorConfigurationResponse Object that includes
		///		- Results
		///			- A JSON Array of elevator relationships matching the search parameters specified by the request parameter
		/// </returns>
		[RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
		[ServiceMethodDescription("Run the elevator configuration report returning a json result set")]
		[ServiceReturnType(typeof(ElevatorConfigurationResponse))]
		public object Get(ElevatorConfigurationReport request)
		{
			IAdminSession adminSession = AdminSession;

			using (var context = new MainDatabaseContext(adminSession))
			{
				// Check to see if the current user is able to access the Partitions specified by the request
				var userPartitions = context.Partitions
					.FilterPartitionByAccess(adminSession, Permissions.Reporting_Configuration)
					.Where(a => request.PartitionIds.Contains(a.Id))
					.ToList();

				// An empty or absent match means either none of the requested ids exist or the
				// administrator lacks Reporting_Configuration on all of them. Both cases return
				// the same validation error, so the response does not reveal which.
				if (userPartitions == null || userPartitions.Count == 0)
				{
					return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("Invalid Partition(s) specified"));
				}

				// The partition list is built only from ids that passed the access filter above,
				// so the SQL template only ever receives ids the administrator may report on. They
				// are joined as plain numbers, for example "3,7,12".
				var results = context.Database.SqlQuery<ElevatorConfigurationEntry>
				(
					string.Format(
						SQL.vElevatorConfiguration,
						string.Join(",", userPartitions.Select(a => a.Id).ToArray().Select(a => a.ToString()).ToArray())
					)
				).ToList();

				return new ElevatorConfigurationResponse()
				{
					Results = results.OrderBy(a => a.SiteName).ThenBy(a => a.ElevatorName).ThenBy(a => a.FloorNumber).ToList()
				};
			}
		}

		#endregion
	}
}
