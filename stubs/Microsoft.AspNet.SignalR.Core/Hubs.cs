// Stands in for ASP.NET SignalR 2's Microsoft.AspNet.SignalR.Hubs types (library not served): only the
// members the callers use.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Hubs
{
	public interface IHub
	{
		HubCallerContext Context { get; set; }

		IGroupManager Groups { get; set; }

		Task OnConnected();
	}

	/// <summary>
	/// Addresses connections of a hub; each addressee is a dynamic proxy on which any method call is
	/// sent to the addressed connections (or called explicitly with Invoke(method, args)).
	/// </summary>
	public interface IHubConnectionContext<T>
	{
		T Group(string groupName, params string[] excludeConnectionIds);

		T Groups(IList<string> groupNames, params string[] excludeConnectionIds);
	}

	public class HubDescriptor
	{
		public string Name { get; set; }

		public Type HubType { get; set; }
	}

	public interface IHubIncomingInvokerContext
	{
		IHub Hub { get; }
	}

	public interface IAuthorizeHubConnection
	{
		bool AuthorizeHubConnection(HubDescriptor hubDescriptor, IRequest request);
	}

	public interface IAuthorizeHubMethodInvocation
	{
		bool AuthorizeHubMethodInvocation(IHubIncomingInvokerContext hubIncomingInvokerContext, bool appliesToMethod);
	}
}
