/*
 * Windows service that hosts the ServiceStack web API on an HTTP listener. The host object is
 * built in the constructor but only initialised and started in OnStart. OnStop stops the host and
 * Dispose releases it. AppHost.Configure wires a route, authentication backed by an in-memory
 * cache, request validation and a catch-all handler that serves static files.
 */
using System;
using System.Security.Principal;
using System.ServiceProcess;
using ServiceStack.WebHost.Endpoints;
using Funq;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface;
using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;
using ServiceStack.ServiceInterface.Validation;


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
            /// Services are discovered in the assembly that holds NetworkingConfigService, and
            /// "VAX" is the service name given to the base host.
            /// </summary>
            public AppHost()
                : base("VAX", typeof(NetworkingConfigService).Assembly)
            {

            }

            public override void Configure(Funq.Container container)
            {
                this.Routes.Add<NetworkingConfig>("/api/NetworkConfig");
                // The auth feature keeps user sessions in the ICacheClient registered next. Here
                // that is process memory, so sessions do not survive a restart.
                this.Plugins.Add(new AuthFeature(() => new AuthUserSession(), new IAuthProvider[] { new HCAuthProvider() }));
                container.Register<ICacheClient>(new MemoryCacheClient());
                this.Plugins.Add(new ValidationFeature());
                // The DataAnnotations of the request DTOs (Required, StringLength, MayNotContainValidator).
                this.Plugins.Add(new ProtectorNet.WebServices.AttributeValidationPlugin());
                // Registers the validators found in this assembly so that ValidationFeature can
                // run them.
                container.RegisterValidators(typeof(AppHost).Assembly);
                // The web root is the program's folder.
                this.CatchAllHandlers.Add((httpMethod, pathInfo, filePath) => CompressedStaticFileHandler.Factory(AppDomain.CurrentDomain.BaseDirectory, "/", pathInfo));
            }
        }

        protected override void OnStart(string[] args)
        {
            var addr = "http://*:81/";
            if (args.Length > 0)
            {
                addr = args[0];
            }

            // Init configures the host and must precede Start.
            this.appHost.Init();
            this.appHost.Start(addr);
            Console.WriteLine("AppHost Created at {0}, listening on {1}", DateTime.Now, addr);
        }

        /// <summary>
        /// Starts the host as the service would, for a run in a console.
        /// </summary>
        internal void StartInConsole(string[] args)
        {
            OnStart(args);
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
