// Stands in for ServiceStack v3 ServiceStack.WebHost.Endpoints: the self-hosting AppHost on
// HttpListener (Init, Start(url), Stop), plugins, global request filters, routes and EndpointHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Funq;
using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints.Support;

namespace ServiceStack.WebHost.Endpoints
{
	public interface IPlugin
	{
		void Register(IAppHost appHost);
	}

	/// <summary>Gives the handler for a request that no route takes, or null.</summary>
	public delegate EndpointHandlerBase HttpHandlerResolverDelegate(string httpMethod, string pathInfo, string filePath);

	public interface IAppHost
	{
		Container Container { get; }
		ServiceRoutes Routes { get; }
		List<Action<IHttpRequest, IHttpResponse, object>> RequestFilters { get; }
		List<HttpHandlerResolverDelegate> CatchAllHandlers { get; }
		List<IPlugin> Plugins { get; }
		void RegisterService(Type serviceType);
		void Register<T>(T instance);
		T TryResolve<T>();
	}

	public class EndpointHostConfig
	{
		/// <summary>The folder the web root (VirtualPathProvider.RootDirectory) stands for; the program's folder by default.</summary>
		public string WebHostPhysicalPath { get; set; }
	}

	public class VirtualDirectory
	{
		public VirtualDirectory(string realPath)
		{
			this.RealPath = realPath;
		}

		public string RealPath { get; private set; }
	}

	public class VirtualPathProvider
	{
		public VirtualPathProvider(string rootPath)
		{
			this.RootDirectory = new VirtualDirectory(rootPath);
		}

		public VirtualDirectory RootDirectory { get; private set; }
	}

	public static class EndpointHost
	{
		public static IAppHost AppHost { get; internal set; }

		public static EndpointHostConfig Config { get; internal set; }

		public static VirtualPathProvider VirtualPathProvider { get; internal set; }
	}

	/// <summary>
	/// Serves the services of the named assemblies over HttpListener: Configure(container) registers
	/// what they need; Init() finds the services and routes; Start(url) listens.
	/// </summary>
	public abstract class AppHostHttpListenerBase : IAppHost, IDisposable
	{
		private readonly Assembly[] assembliesWithServices;
		private readonly ServiceController serviceController;
		private HttpListener listener;
		private Thread listenThread;

		protected AppHostHttpListenerBase(string serviceName, params Assembly[] assembliesWithServices)
		{
			this.ServiceName = serviceName;
			this.assembliesWithServices = assembliesWithServices;
			this.Container = new Container();
			this.Routes = new ServiceRoutes();
			this.RequestFilters = new List<Action<IHttpRequest, IHttpResponse, object>>();
			this.CatchAllHandlers = new List<HttpHandlerResolverDelegate>();
			this.Plugins = new List<IPlugin>();
			this.Config = new EndpointHostConfig { WebHostPhysicalPath = AppDomain.CurrentDomain.BaseDirectory };
			this.serviceController = new ServiceController(this);
		}

		public string ServiceName { get; private set; }
		public Container Container { get; private set; }
		public ServiceRoutes Routes { get; private set; }
		public List<Action<IHttpRequest, IHttpResponse, object>> RequestFilters { get; private set; }
		public List<HttpHandlerResolverDelegate> CatchAllHandlers { get; private set; }
		public List<IPlugin> Plugins { get; private set; }
		public EndpointHostConfig Config { get; private set; }

		public abstract void Configure(Container container);

		public void SetConfig(EndpointHostConfig config)
		{
			this.Config = config;
		}

		public void RegisterService(Type serviceType)
		{
			this.serviceController.RegisterService(serviceType);
		}

		public void Register<T>(T instance)
		{
			this.Container.Register(instance);
		}

		public T TryResolve<T>()
		{
			return this.Container.TryResolve<T>();
		}

		public T Resolve<T>()
		{
			return this.Container.Resolve<T>();
		}

		/// <summary>Configures the host, loads the plugins, finds the services and their routes.</summary>
		public virtual void Init()
		{
			EndpointHost.AppHost = this;
			EndpointHost.Config = this.Config;

			foreach (var assembly in this.assembliesWithServices)
				this.serviceController.RegisterServicesIn(assembly);

			Configure(this.Container);

			foreach (var plugin in this.Plugins.ToList())
				plugin.Register(this);

			if (!this.Container.Exists(typeof(ICacheClient)))
				this.Container.Register<ICacheClient>(new MemoryCacheClient());

			foreach (var assembly in this.assembliesWithServices)
				this.Routes.AddFromAssembly(assembly);
			this.Routes.AddFromTypes(this.serviceController.RequestTypes);
			// The predefined routes: every request type a service handles is also reachable by its name.
			foreach (var requestType in this.serviceController.RequestTypes)
			{
				this.Routes.Add(requestType, "/json/reply/" + requestType.Name, null);
				this.Routes.Add(requestType, "/json/syncreply/" + requestType.Name, null);
			}

			EndpointHost.Config = this.Config;
			EndpointHost.VirtualPathProvider = new VirtualPathProvider(this.Config.WebHostPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory);
		}

		/// <summary>Listens on urlBase (an HttpListener prefix such as http://*:81/) on a background thread.</summary>
		public virtual void Start(string urlBase)
		{
			if (EndpointHost.AppHost == null)
				Init();

			this.listener = new HttpListener();
			this.listener.Prefixes.Add(urlBase.EndsWith("/") ? urlBase : urlBase + "/");
			this.listener.Start();

			this.listenThread = new Thread(Listen) { IsBackground = true, Name = this.ServiceName + " listener" };
			this.listenThread.Start();
		}

		private void Listen()
		{
			var current = this.listener;
			while (current != null && current.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = current.GetContext();
				}
				catch (Exception)
				{
					// The listener was stopped.
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => ProcessRequest(context));
			}
		}

		protected virtual void ProcessRequest(HttpListenerContext context)
		{
			var httpReq = new ListenerRequest(context.Request, this);
			var httpRes = new ListenerResponse(context.Response);
			try
			{
				this.serviceController.Execute(httpReq, httpRes);
			}
			catch (Exception ex)
			{
				// Nothing thrown while answering one request may end the listener's process.
				Console.Error.WriteLine(ex);
			}
			finally
			{
				httpRes.Close();
			}
		}

		public virtual void Stop()
		{
			var current = this.listener;
			this.listener = null;
			if (current == null)
				return;
			try
			{
				current.Stop();
				current.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		public virtual void Dispose()
		{
			Stop();
			if (EndpointHost.AppHost == this)
				EndpointHost.AppHost = null;
			this.Container.Dispose();
		}
	}
}
