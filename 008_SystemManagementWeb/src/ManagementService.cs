using System;
using System.Security.Principal;
using System.ServiceProcess;
using ServiceStack.WebHost.Endpoints;
using Funq;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface;
using ServiceStack.Configuration;
using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;


namespace SystemManagementWeb
{
    internal class ManagementService : ServiceBase
    {

        private AppHost appHost;

        private System.ComponentModel.IContainer components;

        public ManagementService()
        {
            InitializeComponent();
            this.appHost = new AppHost();
        }


        public class AppHost : AppHostHttpListenerBase
        {
            /// <summary>
            /// Services are discovered from the assembly that contains NetworkingConfigService.
            /// </summary>
            public AppHost()
                : base("VAX", typeof(NetworkingConfigService).Assembly)
            {

            }

            public override void Configure(Funq.Container container)
            {
                this.Routes.Add<NetworkingConfig>("/api/NetworkConfig");
            }
        }

        protected override void OnStart(string[] args)
        {
            // The first service start argument overrides the default listen address on port 81.
            var addr = "http://*:81/";
            if (args.Length > 0)
            {
                addr = args[0];
            }

            this.appHost.Init();
            this.appHost.Start(addr);
            Console.WriteLine("AppHost Created at {0}, listening on {1}", DateTime.Now, addr);
            // Blocks OnStart waiting for a key press.
            Console.ReadKey();
        }


        protected override void OnStop()
        {
            this.appHost.Stop();
        }




        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // appHost is disposed whether or not disposing is true.
            this.appHost.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "ManagementService";
        }
    }
}
