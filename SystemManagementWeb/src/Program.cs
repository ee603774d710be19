using System;
using System.ServiceProcess;
using System.Threading;

namespace SystemManagementWeb
{
    internal static class Program
    {
        /// <summary>
        /// Runs as the Windows service ManagementService; with a listen address as its first
        /// argument (or started from a console) it runs in the console until the process is ended.
        /// </summary>
        private static void Main(string[] args)
        {
            var service = new ManagementService();
            if (args.Length == 0 && !Environment.UserInteractive)
            {
                ServiceBase.Run(service);
                return;
            }

            service.StartInConsole(args);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
