/*
 * Brings one or more databases up to the latest Entity Framework schema. SetupDB picks the targets
 * and passes each connection string to Migrate in turn. Migrate creates a missing database through
 * the migrate-to-latest initializer, then applies pending migrations with a DbMigrator on the same
 * connection.
 */
using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using log4net;
using ProtectorNet.Db;

namespace ProtectorNet
{
    public static class DbSetupHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbSetupHelper));

        public static void SetupDB()
        {
            IMultiTenantConfigurationManager confManager = new MultiTenantConfigurationManager();
            if (confManager.MultiTenantMode)
            {
                MultiTenantConfiguration conf = confManager.LoadConfiguration();
                foreach (MultiTenantConfigurationItem config in conf.ConfigurationItems)
                {
                    // Disabled tenants are skipped. Because Migrate rethrows, a failing tenant
                    // stops the loop for all tenants after it.
                    if (!config.Enabled)
                        continue;
                    Migrate(config.ConnectionString);
                }
            }
            else
            {
                // If the entry is missing, the indexer returns null and reading ConnectionString
                // throws.
                string conn = ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString;
                Migrate(conn);
            }
        }

        public static void Migrate(string connectionString)
        {
            try
            {

                // SetInitializer is global per context type, so it affects every later
                // MainDatabaseContext in the process. Passing true makes the initializer use the
                // connection of the context it receives.
                var Initializer = new MigrateDatabaseToLatestVersion<MainDatabaseContext, DBConfiguration>(true);
                Database.SetInitializer(Initializer);

                MainDatabaseContext db = new MainDatabaseContext(connectionString, -1);
                db.Database.CommandTimeout = 180000;

                if (!Database.Exists(connectionString))
                {
                    // Querying a database that does not exist yet runs the initializer, which
                    // creates it.
                    db.Customers.ToList();
                    Initializer.InitializeDatabase(db);
                }

                var configuration = new DBConfiguration();
                configuration.CommandTimeout = int.MaxValue;
                configuration.TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(connectionString, "System.Data.SqlClient");
                DbMigrator migrator = new System.Data.Entity.Migrations.DbMigrator(configuration);
                migrator.Update();


            }
            catch (Exception ex)
            {
                log.Error(ex);
                // A bare throw keeps the original stack trace for callers.
                throw;
            }
        }
    }
}
