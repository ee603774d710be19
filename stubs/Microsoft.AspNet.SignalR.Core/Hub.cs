// Stands in for ASP.NET SignalR 2's Hub, HubCallerContext, IRequest, IGroupManager, IHubContext and
// IUserIdProvider (library not served): only the members the callers use.
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
	/// <summary>
	/// Base of a hub class. A new instance serves each connect and each method call; the host sets
	/// Context and Groups before calling it.
	/// </summary>
	public abstract class Hub : IHub
	{
		public HubCallerContext Context { get; set; }

		public IGroupManager Groups { get; set; }

		/// <summary>
		/// Runs once when a client connects, before it receives any call.
		/// </summary>
		public virtual Task OnConnected()
		{
			return Task.FromResult(true);
		}
	}

	public class HubCallerContext
	{
		public HubCallerContext(IRequest request, string connectionId)
		{
			Request = request;
			ConnectionId = connectionId;
		}

		public string ConnectionId { get; private set; }

		public IRequest Request { get; private set; }
	}

	/// <summary>
	/// The HTTP request of a connection or method call.
	/// </summary>
	public interface IRequest
	{
		/// <summary>
		/// The request's cookies by name.
		/// </summary>
		IDictionary<string, Cookie> Cookies { get; }
	}

	/// <summary>
	/// Group membership of the connections of one hub.
	/// </summary>
	public interface IGroupManager
	{
		Task Add(string connectionId, string groupName);
	}

	/// <summary>
	/// A hub seen from outside a hub call: sends to its connections.
	/// </summary>
	public interface IHubContext
	{
		IHubConnectionContext<dynamic> Clients { get; }

		IGroupManager Groups { get; }
	}

	/// <summary>
	/// Maps a request to the id of its user.
	/// </summary>
	public interface IUserIdProvider
	{
		string GetUserId(IRequest request);
	}

	public static class GlobalHost
	{
		static readonly Infrastructure.IConnectionManager connectionManager = new Infrastructure.ConnectionManager();
		static readonly Hubs.HubPipeline hubPipeline = new Hubs.HubPipeline();

		/// <summary>
		/// The modules (e.g. an AuthorizeModule) every hub connection and call of this process passes.
		/// </summary>
		public static Hubs.IHubPipeline HubPipeline
		{
			get { return hubPipeline; }
		}

		/// <summary>
		/// The process-wide hub contexts; hub hosts deliver through the same instance.
		/// </summary>
		public static Infrastructure.IConnectionManager ConnectionManager
		{
			get { return connectionManager; }
		}
	}
}
