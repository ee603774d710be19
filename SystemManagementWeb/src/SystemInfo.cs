using System.Collections.Generic;
using ServiceStack.ServiceInterface.ServiceModel;

namespace SystemManagementWeb
{
    /// <summary>
    /// Requests and responses of SystemService. The code names no route for them, so they are
    /// reached at ServiceStack's predefined /json/reply/{RequestType}.
    /// </summary>
    public class SystemInfo
    {
    }

    public class SystemInfoResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Service name to its status, or "Not Installed".
        /// </summary>
        public Dictionary<string, string> ServiceStatus { get; set; }
    }

    public class GetSystemSettings
    {
    }

    public class SystemSettings
    {
        public string ServerAddress { get; set; }
        public string DealerName { get; set; }
        public string DealerPhone { get; set; }
        public string DealerEmail { get; set; }
        public string DealerSite { get; set; }
        public string ConnectionString { get; set; }
    }

    public class SetSystemSettings
    {
        public string ServerAddress { get; set; }
        public string DealerName { get; set; }
        public string DealerPhone { get; set; }
        public string DealerEmail { get; set; }
        public string DealerSite { get; set; }
    }

    public class StartService
    {
        public string Service { get; set; }
    }

    public class StopService
    {
        public string Service { get; set; }
    }

    public class RestartService
    {
        public string Service { get; set; }
    }

    public class ServiceResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Timeout in seconds before the reboot, 5 when not given.
    /// </summary>
    public class DoRebootRequest
    {
        public int? Timeout { get; set; }
    }

    public class DoRebootResponse
    {
        public DoRebootResponse(int timeout)
        {
            Timeout = timeout;
        }

        public int Timeout { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Timeout in seconds before the shutdown, 5 when not given.
    /// </summary>
    public class DoShutdownRequest
    {
        public int? Timeout { get; set; }
    }

    public class DoShutdownResponse
    {
        public DoShutdownResponse(int timeout)
        {
            Timeout = timeout;
        }

        public int Timeout { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }
}
