/*
 * Builds scheduled cleanup actions that soft-delete old rows by setting DeletedOn to the
 * database's UTC time. Each action loads the multi-tenant configuration when it runs, not when it
 * is built, and repeats its updates against every tenant database. With no tenant items
 * configured, it falls back to the single database named MainDatabaseContext in the application
 * connection strings. The cutoff is numOfDaysOld days before the UTC time at which the action
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using ServiceStack.OrmLite;

namespace ProtectorNet.TaskManager
{
    internal static class SystemTasks
    {
        /// <summary>
        /// Marks non-recurring holidays whose InitialDate falls before the cutoff and skips rows
        /// already deleted. Example: with numOfDaysOld 30, a one-off holiday from 31 days ago is
        /// marked and one from 29 days ago is kept.
        /// </summary>
        internal static Action<ITaskManagerHandle> ClearOldHolidays(int numOfDaysOld)
        {
            return (handle) =>
            {
	          var config = IOC.R<IMultiTenantConfigurationManager>().LoadConfiguration();

                var date = DateTime.UtcNow.AddDays(-1 * numOfDaysOld);

                var items = config.ConfigurationItems.Count() > 0 ? config.ConfigurationItems : new List<MultiTenantConfigurationItem>() {

                    new MultiTenantConfigurationItem()
                    {
                         ConnectionString = ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString
                    }

                };

                foreach (var item in items)
                {
	                var dbFactory = IOC.R<IDbConnectionFactory>();

                    // The connection is disposed after each tenant. An exception on one tenant
                    // leaves the action before later tenants are reached.
                    using (IDbConnection dbConnection = TenantDBHelpers.Open(dbFactory, item.AsTenantConfig()))
                    {
	                   dbConnection.Execute("Update Holidays SET DeletedOn = GETUTCDATE() Where WillReoccur = 0 and DeletedOn is null and InitialDate < @Date", new { Date = date });
                    }
                }
            };      
        }

        /// <summary>
        /// Same pattern for door and floor one-time run entries, comparing StopTime with the
        /// cutoff. Both updates share one connection per tenant.
        /// </summary>
        internal static Action<ITaskManagerHandle> ClearOldOTR(int numOfDaysOld)
        {
            return (handle) =>
            {
                var config = IOC.R<IMultiTenantConfigurationManager>().LoadConfiguration();

                var date = DateTime.UtcNow.AddDays(-1 * numOfDaysOld);

                var items = config.ConfigurationItems.Count() > 0 ? config.ConfigurationItems : new List<MultiTenantConfigurationItem>() {

                    new MultiTenantConfigurationItem()
                    {
                         ConnectionString = ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString
                    }

                };

                foreach (var item in items)
                {
	                var dbFactory = IOC.R<IDbConnectionFactory>();
                    using (IDbConnection dbConnection = TenantDBHelpers.Open(dbFactory, item.AsTenantConfig()))
                    {
	                    dbConnection.Execute("Update DoorOneTimeRunTimeZones SET DeletedOn = GETUTCDATE() Where StopTime < @Date and DeletedOn is null", new { Date = date });
	                    dbConnection.Execute("Update FloorOneTimeRunTimeZones SET DeletedOn = GETUTCDATE() Where StopTime < @Date and DeletedOn is null", new { Date = date });
                    }
                }
            };
        }
    }
}
