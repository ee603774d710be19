/*
 * Serves database-level endpoints. One reports whether the database exists and holds any customer,
 * and the others, for system administrators only, count or purge notification and
 * administrative-log rows belonging to the session's customer. Each handler opens its own
 * MainDatabaseContext and disposes it before returning. The two purge handlers follow the same
 * order: a bulk delete, a recount of what remains, a purge entry through AdminLogFactory on the
 * same context, then SaveChanges. The count they return is therefore taken after the delete and
 * before anything is saved.
 */
using EntityFramework.Extensions;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace ProtectorNet.WebServices.DBConfigurationService
{
    [ServiceDescription("Database Service", "Perform database level operations")]
    public class DBConfigurationService : HCServiceBase
    {

        /// <summary>
        /// This endpoint carries no Authenticate attribute, unlike the others in this service.
        /// </summary>
        [ServiceReturnType(typeof(ExistsResponse))]
        [ServiceMethodDescription("Determines if the database exists yet")]
        public object Get(Exists request)
        {
            // Checking the connection string first answers false without opening a context when
            // there is no database. A database that has no Customers rows also answers false, so
            // "exists" here means the database is present and holds at least one customer.
            if (!Database.Exists(GetConnectionString()))
            {
                return new ExistsResponse(false);
            }
            using (var db = new MainDatabaseContext(GetConnectionString()))
            {
                return new ExistsResponse(db.Customers.Any());
            }
        }

        [Authenticate,RequiresSysAdmin]
        [ServiceReturnType(typeof(AdministrativeLogInfoResponse))]
        [ServiceMethodDescription("Returns information regarding the number of admin log entries in the database")]
        public object Get(AdministrativeLogInfo request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Only rows of the session's customer are counted, not the whole table.
                var noRec = db.AdministrativeLog.Where(n=>n.CustomerId==session.CustomerId).Count();
                return new AdministrativeLogInfoResponse()
                {
                    Records = noRec
                };
            }
        }

        [Authenticate, RequiresSysAdmin]
        [ServiceReturnType(typeof(NotificationInfoResponse))]
        [ServiceMethodDescription("Returns information regarding the number of notifications in the database")]
        public object Get(NotificationInfo request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var noRec = db.Notifications.Where(n => n.CustomerId == session.CustomerId).Count();
                return new NotificationInfoResponse()
                {
                    Records = noRec
                };
            }
        }

        [Authenticate, RequiresSysAdmin]
        [ServiceReturnType(typeof(PurgeNotificationsResponse))]
        [ServiceMethodDescription("Purge Notifications From Database")]
        public object Delete(PurgeNotifications request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                ((IObjectContextAdapter)db).ObjectContext.CommandTimeout = 0;
                // The bulk Delete from EntityFramework.Extensions sends one DELETE statement
                // straight to the database without loading entities, so it does not wait for
                // SaveChanges. DiffDays counts day boundaries from UtcTime to DateTime.Now, and
                // the strict > means AgeInDays 30 removes rows 31 or more days apart. AgeInDays -1
                // matches every row whose difference is 0 or more.
                db.Notifications
                    .Where(n => n.CustomerId == session.CustomerId && DbFunctions.DiffDays(n.UtcTime, DateTime.Now) > request.AgeInDays)
                    .Delete();
                var noRec = db.Notifications.Where(n => n.CustomerId == session.CustomerId).Count();
                // First throws if the session's customer row is missing, and by then the bulk
                // delete has already run.
                var cust = db.Customers.Where(a => a.Id == session.CustomerId).First();
                AdminLogFactory.DatabasePurgeNotifications(db, cust, session, request.AgeInDays);
                // The purge is already in the database, so this save writes only what the log call
                // added to the context.
                db.SaveChanges();
                return new PurgeNotificationsResponse()
                {
                    Records = noRec
                };
            }
        }

        [Authenticate, RequiresSysAdmin]
        [ServiceReturnType(typeof(PurgeAdministrativeLogResponse))]
        [ServiceMethodDescription("Purge Admin Log Entries From Database")]
        public object Delete(PurgeAdministrativeLog request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                ((IObjectContextAdapter)db).ObjectContext.CommandTimeout = 0;
                // Same steps as the notification purge, measured against ChangedOn. The count
                // below is taken before the new log entry is saved.
                db.AdministrativeLog
                   .Where(n => n.CustomerId == session.CustomerId && DbFunctions.DiffDays(n.ChangedOn, DateTime.Now) > request.AgeInDays)
                   .Delete();

                var noRec = db.AdministrativeLog.Where(n => n.CustomerId == session.CustomerId).Count();
                var cust = db.Customers.Where(a => a.Id == session.CustomerId).First();
                AdminLogFactory.DatabasePurgeAdminLog(db, cust, session, request.AgeInDays);
                db.SaveChanges();
                return new PurgeAdministrativeLogResponse()
                {
                    Records = noRec
                };
            }
        }
    }

    [Route("/api/Database/Notifications", "DELETE")]
    public class PurgeNotifications
    {
        /// <summary>
        /// The range is checked against the strict &gt; comparison used in Delete: 0 keeps rows
        /// from today only, and 3650 keeps roughly ten years.
        /// </summary>
        [Required, Range(-1, 3650)]
        [Description("Records at or above this day will be deleted")]
        public int AgeInDays { get; set; }
    }
    public class PurgeNotificationsResponse
    {
        [Description("Number of Records Remaining")]
        public int Records { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/Database/Notifications", "GET")]
    public class NotificationInfo
    {
    }
    public class NotificationInfoResponse
    {
        [Description("Number of Records")]
        public int Records { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/Database/AdminLog", "DELETE")]
    public class PurgeAdministrativeLog
    {
        [Required, Range(-1, 3650)]
        [Description("Records at or above this day will be deleted")]
        public int AgeInDays { get; set; }
    }
    public class PurgeAdministrativeLogResponse
    {
        [Description("Number of Records Remaining")]
        public int Records { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/Database/AdminLog", "GET")]
    public class AdministrativeLogInfo
    {
    }
    public class AdministrativeLogInfoResponse
    {
        [Description("Number of Records")]
        public int Records { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/Database", "GET")]
    [IgnoreLicenseRequestFilter]
    public class Exists
    {
    }

    public class ExistsResponse
    {
        [Description("Value indicating whether db exists or not")]
        public bool Exists { get; set; }
        public ResponseStatus ResponseStatus { get; set; }

        public ExistsResponse(bool exists)
        {
            Exists = exists;
        }

        public ExistsResponse()
        {
        }
    }
}
