// Stands in for ASP.NET SignalR 2's connection manager and hub contexts (library not served): every call
// made on Clients.Group(...)/Clients.Groups(...) is written, as one JSON line, to each open connection of
// the hub that is in one of the groups.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;

namespace Microsoft.AspNet.SignalR.Infrastructure
{
	public interface IConnectionManager
	{
		IHubContext GetHubContext<T>() where T : IHub;

		IHubContext GetHubContext(string hubName);
	}

	public class ConnectionManager : IConnectionManager
	{
		readonly ConcurrentDictionary<string, HubContext> hubs = new ConcurrentDictionary<string, HubContext>(StringComparer.OrdinalIgnoreCase);

		public IHubContext GetHubContext<T>() where T : IHub
		{
			return GetHubContext(typeof(T).Name);
		}

		public IHubContext GetHubContext(string hubName)
		{
			return hubs.GetOrAdd(hubName, name => new HubContext(name));
		}
	}

	/// <summary>
	/// The open connections and the groups of one hub.
	/// </summary>
	internal class HubContext : IHubContext, IGroupManager
	{
		internal readonly string Name;
		internal readonly ConcurrentDictionary<string, HubConnection> Connections = new ConcurrentDictionary<string, HubConnection>();
		readonly ConcurrentDictionary<string, ConcurrentDictionary<string, bool>> groups = new ConcurrentDictionary<string, ConcurrentDictionary<string, bool>>();

		public HubContext(string name)
		{
			Name = name;
			Clients = new HubConnectionContext(this);
		}

		public IHubConnectionContext<dynamic> Clients { get; private set; }

		public IGroupManager Groups
		{
			get { return this; }
		}

		public Task Add(string connectionId, string groupName)
		{
			groups.GetOrAdd(groupName, g => new ConcurrentDictionary<string, bool>())[connectionId] = true;
			return Task.FromResult(true);
		}

		internal void Remove(HubConnection connection)
		{
			HubConnection removed;
			Connections.TryRemove(connection.Id, out removed);

			foreach (var members in groups.Values) {
				bool ignored;
				members.TryRemove(connection.Id, out ignored);
			}
		}

		/// <summary>
		/// The open connections in any of the groups, each once, without the excluded ones.
		/// </summary>
		internal IEnumerable<HubConnection> InGroups(IEnumerable<string> groupNames, string[] excludeConnectionIds)
		{
			var ids = new HashSet<string>();

			foreach (var groupName in groupNames) {
				ConcurrentDictionary<string, bool> members;

				if (groups.TryGetValue(groupName, out members)) {
					ids.UnionWith(members.Keys);
				}
			}

			if (excludeConnectionIds != null) {
				ids.ExceptWith(excludeConnectionIds);
			}

			foreach (var id in ids) {
				HubConnection connection;

				if (Connections.TryGetValue(id, out connection)) {
					yield return connection;
				}
			}
		}
	}

	internal class HubConnectionContext : IHubConnectionContext<object>
	{
		readonly HubContext hub;

		public HubConnectionContext(HubContext hub)
		{
			this.hub = hub;
		}

		public object Group(string groupName, params string[] excludeConnectionIds)
		{
			return new ClientProxy(hub, new[] { groupName }, excludeConnectionIds);
		}

		public object Groups(IList<string> groupNames, params string[] excludeConnectionIds)
		{
			return new ClientProxy(hub, groupNames.ToList(), excludeConnectionIds);
		}
	}

	/// <summary>
	/// The clients of some groups: calling any method on it sends that call to them.
	/// </summary>
	public class ClientProxy : DynamicObject
	{
		readonly HubContext hub;
		readonly IList<string> groupNames;
		readonly string[] excludeConnectionIds;

		internal ClientProxy(HubContext hub, IList<string> groupNames, string[] excludeConnectionIds)
		{
			this.hub = hub;
			this.groupNames = groupNames;
			this.excludeConnectionIds = excludeConnectionIds;
		}

		public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
		{
			result = Invoke(binder.Name, args);
			return true;
		}

		/// <summary>
		/// Writes {"hub":..,"method":..,"args":[..]} as one line to each addressed connection. The
		/// returned task completes when every write has been done.
		/// </summary>
		public Task Invoke(string method, params object[] args)
		{
			var line = JsonConvert.SerializeObject(new { hub = hub.Name, method = method, args = args ?? new object[0] });

			return Task.WhenAll(hub.InGroups(groupNames, excludeConnectionIds).Select(c => c.Send(line)).ToArray());
		}
	}

	/// <summary>
	/// One client connection: a response kept open, to which lines are written in order.
	/// </summary>
	internal class HubConnection
	{
		static readonly Encoding Utf8 = new UTF8Encoding(false);

		readonly HubContext hub;
		readonly Stream output;
		readonly object sendLock = new object();
		readonly TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>();
		Task sending = Task.FromResult(true);

		public HubConnection(HubContext hub, string id, Stream output)
		{
			this.hub = hub;
			this.output = output;
			Id = id;
		}

		public string Id { get; private set; }

		/// <summary>
		/// Completes when the connection is closed (by Close or a failed write).
		/// </summary>
		public Task Closed
		{
			get { return closed.Task; }
		}

		public Task Send(string line)
		{
			var bytes = Utf8.GetBytes(line + "\n");

			lock (sendLock) {
				sending = sending.ContinueWith(t => {
					if (closed.Task.IsCompleted) {
						return;
					}

					try {
						output.Write(bytes, 0, bytes.Length);
						output.Flush();
					}
					catch (Exception) {
						Close();
					}
				});

				return sending;
			}
		}

		public void Close()
		{
			hub.Remove(this);
			closed.TrySetResult(true);
		}
	}
}
