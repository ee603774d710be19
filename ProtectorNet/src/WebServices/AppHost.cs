using System.Threading.Tasks;
using Funq;
using ProtectorNet.Resources;
using ProtectorNet.WebHelpers;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.WebHost.Endpoints;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// The web server component: serves the web services of this assembly on HttpListener at
    /// urlBase, keeps the administrators' sessions in the given cache and serves the web
    /// application's files from webRoot for every other path.
    /// </summary>
    public class AppHost : AppHostHttpListenerBase, IAppComponent
    {
        private readonly ICacheClient cacheClient;
        private readonly string webRoot;
        private readonly string urlBase;

        public AppHost(ICacheClient cacheClient, string webRoot, string urlBase)
            : base("ProtectorNet", typeof(AppHost).Assembly)
        {
            this.cacheClient = cacheClient;
            this.webRoot = webRoot;
            this.urlBase = urlBase;
        }

        public bool IsRunning { get; private set; }

        public string Description { get { return WardenResource.ComponentWebServer; } }

        public override void Configure(Container container)
        {
            this.SetConfig(new EndpointHostConfig { WebHostPhysicalPath = this.webRoot });

            container.Register<ICacheClient>(this.cacheClient);

            this.Plugins.Add(new AuthFeature(() => new HCCustomSession(), new IAuthProvider[] { new HCAuthProvider() }));
            this.Plugins.Add(new AttributeValidationPlugin());

            // The tenant goes first: the licence filter and the services read it.
            this.RequestFilters.Add(new TenantRequestFilter().RequestFilter);
            this.RequestFilters.Add(new LicenseRequestFilter().RequestFilter);

            this.CatchAllHandlers.Add((httpMethod, pathInfo, filePath) => CompressedStaticFileHandler.Factory(this.webRoot, "/", pathInfo));
        }

        Task IAppComponent.Start()
        {
            this.Init();
            this.Start(this.urlBase);
            this.IsRunning = true;
            return Task.FromResult(false);
        }

        Task IAppComponent.Stop()
        {
            this.Stop();
            this.IsRunning = false;
            return Task.FromResult(false);
        }
    }
}
