/*
 * Serves an authenticated web API that reports Windows service status, reads and saves server and
 * dealer settings, and lets System Admins start, stop or restart services and reboot or shut down
 * the machine. The status report and every service-control endpoint depend on GetServices. It
 * builds an allow-list of the web server service plus SQL Server instance services. Those
 * instances come from the single-tenant connection string's Data Source, or from each tenant
 * configuration item when multi-tenant mode is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using ProtectorNet;
using ServiceStack;
using ServiceStack.ServiceInterface;
using Service = ServiceStack.ServiceInterface.Service;

namespace SystemManagementWeb
{

    [Authenticate]
    public class SystemService : Service
    {
        public const string WebServiceName = "VAXWebServer";
        public const string SqlServicePrefix = "MSSQL$";

        private IMultiTenantConfigurationManager manager;
        public IMultiTenantConfigurationManager TenantConfigManager
        {
            // Creates the manager on first access, and later reads reuse that same instance.
            get { return manager ?? (manager = new MultiTenantConfigurationManager()); }
        }

        public object Get(SystemInfo request)
        {
            var results = new Dictionary<string, string>();

            foreach (var service in GetServices())
            {
                var serviceCtrl = new ServiceController(service);
                try
                {
                    // Reading Status throws when no service has this name, so the catch reports
                    // "Not Installed" for it instead of failing the whole request.
                    results.Add(service, serviceCtrl.Status.ToString());
                }
                catch (Exception)
                {
                    results.Add(service, "Not Installed");
                }
            }

            return new SystemInfoResponse
            {
                ServiceStatus = results,
            };
        }

        public object Get(GetSystemSettings request)
        {
            var multiTenantConfiguration = TenantConfigManager.LoadConfiguration();
            // The response merges two stores: server and dealer fields come from the tenant
            // configuration, and the connection string comes from SystemSettingsDataSource.
            var settings = SystemSettingsDataSource.Load();

            return new SystemSettings
            {
                ServerAddress = multiTenantConfiguration.ServerAddress,
                DealerName = multiTenantConfiguration.DealerName,
                DealerPhone = multiTenantConfiguration.DealerPhone,
                DealerEmail = multiTenantConfiguration.DealerEmail,
                DealerSite = multiTenantConfiguration.DealerSite,
                ConnectionString = settings.ConnectionString,
            };
        }

        public object Post(SetSystemSettings request)
        {
            // Loads the current configuration first, so fields not set from the request, such as
            // its configuration items, are saved back unchanged; the connection string is never
            // written here.
            var multiTenantConfiguration = TenantConfigManager.LoadConfiguration();
            multiTenantConfiguration.ServerAddress = request.ServerAddress;
            multiTenantConfiguration.DealerName = request.DealerName;
            multiTenantConfiguration.DealerSite = request.DealerSite;
            multiTenantConfiguration.DealerPhone = request.DealerPhone;
            multiTenantConfiguration.DealerEmail = request.DealerEmail;
            TenantConfigManager.SaveConfiguration(multiTenantConfiguration);

            return new GenericResponse();
        }

        [RequiredRole("System Admin")]
        public object Post(StartService request)
        {
            // Only names on the GetServices allow-list are accepted; any other name throws before
            // a ServiceController is created.
            if (!GetServices().Contains(request.Service))
                throw new InvalidOperationException("Service provided cannot be controlled from this API.");

            var sc = new ServiceController(request.Service);
            // The response is returned without waiting for the service to reach Running.
            sc.Start();
            
            return new ServiceResponse();
        }

        [RequiredRole("System Admin")]
        public object Post(StopService request)
        {
            if (!GetServices().Contains(request.Service))
                throw new InvalidOperationException("Service provided cannot be controlled from this API.");

            var sc = new ServiceController(request.Service);
            sc.Stop();
			
            return new ServiceResponse();
        }

        [RequiredRole("System Admin")]
        public object Post(RestartService request)
        {
            if (!GetServices().Contains(request.Service))
                throw new InvalidOperationException("Service provided cannot be controlled from this API.");

            var sc = new ServiceController(request.Service);
            sc.Stop();
            // Blocks with no timeout until the stop completes, so Start is issued only once the
            // service is fully stopped.
            sc.WaitForStatus(ServiceControllerStatus.Stopped);
            sc.Start();

            return new ServiceResponse();
        }

        [RequiredRole("System Admin")]
        public object Post(DoRebootRequest request)
        {
            // Timeout defaults to 5 seconds and is placed straight into the command line, so a
            // Timeout of 30 runs "shutdown /r /t 30".
            var timeout = request.Timeout.HasValue ? request.Timeout.Value : 5;
            Process.Start("shutdown", "/r /t " + (timeout));

            return new DoRebootResponse(timeout);
        }

        [RequiredRole("System Admin")]
        public object Post(DoShutdownRequest request)
        {
            var timeout = request.Timeout.HasValue ? request.Timeout.Value : 5;
            // Same as the reboot path, but "/s" powers the machine off; a missing Timeout gives
            // "/s /t 5".
            Process.Start("shutdown", "/s /t " + (timeout));

            return new DoShutdownResponse(timeout);
        }

        private List<string> GetServices()
        {
            var services = new List<string>{ WebServiceName };
            bool multiTenantMode = TenantConfigManager.MultiTenantMode;
            if (!multiTenantMode)
            {
                var settings = SystemSettingsDataSource.Load();
                // For "Data Source=SRV\INST;Initial Catalog=Db", the first segment containing
                // "Data Source=" is "Data Source=SRV\INST", and the text after its first backslash
                // adds "MSSQL$INST".
                var dataSource = settings.ConnectionString.Split(';').FirstOrDefault(e => e.Contains("Data Source="));
                // Without a Data Source segment, or with a name that has no backslash, only the
                // web server service is allowed.
                if (string.IsNullOrEmpty(dataSource) || dataSource.IndexOf("\\", StringComparison.Ordinal) == -1)
                {
                    return services;
                }
                services.Add(SqlServicePrefix+dataSource.Substring(dataSource.IndexOf("\\", StringComparison.Ordinal) + 1));
                return services;
            }
            var config = TenantConfigManager.LoadConfiguration();
            foreach (MultiTenantConfigurationItem item in config.ConfigurationItems)
            {
                // Skips empty instance names and instances already added, so each SQL service
                // appears once even when several tenants share it.
                if (!services.Contains(SqlServicePrefix + item.InstanceName)&&item.InstanceName.Length>0)
                    services.Add(SqlServicePrefix + item.InstanceName);
            }
            return services;
        }
    }
}
