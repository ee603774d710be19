// Stands in for ASP.NET SignalR 2's hub pipeline (GlobalHost.HubPipeline, IHubPipeline, AuthorizeModule; library not
// served): the modules every hub connection and hub method call passes; a module that refuses one ends it with 403.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AspNet.SignalR.Hubs
{
	public interface IHubPipeline
	{
		IHubPipeline AddModule(IHubPipelineModule pipelineModule);
	}

	public interface IHubPipelineModule
	{
		bool AuthorizeConnect(HubDescriptor hubDescriptor, IRequest request);

		bool AuthorizeInvoke(IHubIncomingInvokerContext context);
	}

	/// <summary>
	/// Lets through only the connections and calls the given authorizers allow (a null authorizer allows all).
	/// </summary>
	public class AuthorizeModule : IHubPipelineModule
	{
		readonly IAuthorizeHubConnection connectionAuthorizer;
		readonly IAuthorizeHubMethodInvocation invocationAuthorizer;

		public AuthorizeModule(IAuthorizeHubConnection globalConnectionAuthorizer, IAuthorizeHubMethodInvocation globalInvocationAuthorizer)
		{
			connectionAuthorizer = globalConnectionAuthorizer;
			invocationAuthorizer = globalInvocationAuthorizer;
		}

		public bool AuthorizeConnect(HubDescriptor hubDescriptor, IRequest request)
		{
			return connectionAuthorizer == null || connectionAuthorizer.AuthorizeHubConnection(hubDescriptor, request);
		}

		public bool AuthorizeInvoke(IHubIncomingInvokerContext context)
		{
			return invocationAuthorizer == null || invocationAuthorizer.AuthorizeHubMethodInvocation(context, false);
		}
	}

	internal class HubPipeline : IHubPipeline
	{
		readonly List<IHubPipelineModule> modules = new List<IHubPipelineModule>();

		public IHubPipeline AddModule(IHubPipelineModule pipelineModule)
		{
			lock (modules) {
				modules.Add(pipelineModule);
			}

			return this;
		}

		public IHubPipelineModule[] Modules
		{
			get {
				lock (modules) {
					return modules.ToArray();
				}
			}
		}
	}

	internal class HubIncomingInvokerContext : IHubIncomingInvokerContext
	{
		public HubIncomingInvokerContext(IHub hub)
		{
			Hub = hub;
		}

		public IHub Hub { get; private set; }
	}
}
