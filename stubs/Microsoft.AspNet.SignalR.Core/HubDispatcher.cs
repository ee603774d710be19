// Stands in for ASP.NET SignalR 2's hub endpoint (library not served). Only this plain HTTP form is served,
// under the host's base path:
//   GET  {base}/{hub}                          connects: the response stays open; its first line is
//                                              {"connectionId":".."}, then each call sent to the connection's
//                                              groups arrives as one line {"hub":..,"method":..,"args":[..]}.
//                                              The hub's OnConnected runs with the request's cookies.
//   POST {base}/{hub}/{method}?connectionId=.. body: JSON array of arguments; calls the hub method with the
//                                              request's cookies and answers {"result":..} (500 {"error":..}).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Hubs
{
	public class HubDispatcher : IDisposable
	{
		static readonly ConcurrentDictionary<string, Type> hubTypes = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		readonly string basePath;
		readonly ConcurrentDictionary<HubConnection, bool> open = new ConcurrentDictionary<HubConnection, bool>();

		/// <param name="basePath">The path the hubs are served under, e.g. "/rt".</param>
		public HubDispatcher(string basePath)
		{
			this.basePath = "/" + (basePath ?? "").Trim('/');
		}

		public async Task ProcessRequest(HttpListenerContext context)
		{
			try {
				var path = context.Request.Url.AbsolutePath;

				if (basePath != "/") {
					if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
						WriteJson(context.Response, 404, new { error = "Not found" });
						return;
					}

					path = path.Substring(basePath.Length);
				}

				var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				var hubType = parts.Length > 0 ? FindHub(parts[0]) : null;

				if (hubType != null && parts.Length == 1 && context.Request.HttpMethod == "GET") {
					await Connect(context, hubType);
				}
				else if (hubType != null && parts.Length == 2 && context.Request.HttpMethod == "POST") {
					await Call(context, hubType, parts[1]);
				}
				else {
					WriteJson(context.Response, 404, new { error = "Not found" });
				}
			}
			catch (Exception) {
				try {
					context.Response.Abort();
				}
				catch (Exception) {
				}
			}
		}

		async Task Connect(HttpListenerContext context, Type hubType)
		{
			var descriptor = new HubDescriptor { Name = hubType.Name, HubType = hubType };

			if (((HubPipeline)GlobalHost.HubPipeline).Modules.Any(m => !m.AuthorizeConnect(descriptor, new Request(context.Request)))) {
				WriteJson(context.Response, 403, new { error = "Forbidden" });
				return;
			}

			var hub = (HubContext)GlobalHost.ConnectionManager.GetHubContext(hubType.Name);
			var response = context.Response;

			response.ContentType = "application/json; charset=utf-8";
			response.SendChunked = true;

			var connection = new HubConnection(hub, Guid.NewGuid().ToString(), response.OutputStream);

			hub.Connections[connection.Id] = connection;
			open[connection] = true;

			try {
				await connection.Send(JsonConvert.SerializeObject(new { connectionId = connection.Id }));
				await CreateHub(hubType, hub, context.Request, connection.Id).OnConnected();
				await connection.Closed;
			}
			finally {
				bool ignored;
				open.TryRemove(connection, out ignored);
				connection.Close();

				try {
					response.Close();
				}
				catch (Exception) {
				}
			}
		}

		async Task Call(HttpListenerContext context, Type hubType, string methodName)
		{
			var hub = (HubContext)GlobalHost.ConnectionManager.GetHubContext(hubType.Name);
			string body;

			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
				body = reader.ReadToEnd();
			}

			var args = string.IsNullOrWhiteSpace(body) ? new JArray() : JArray.Parse(body);
			// Methods match only by their C# name here. SignalR also resolves a method by its
			// [HubMethodName] attribute.
			var method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(m => !m.IsSpecialName
					&& m.GetBaseDefinition().DeclaringType != typeof(Hub)
					&& m.GetBaseDefinition().DeclaringType != typeof(object)
					&& string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase)
					&& m.GetParameters().Length == args.Count);

			if (method == null) {
				WriteJson(context.Response, 404, new { error = "No method " + methodName + " with " + args.Count + " argument(s) on hub " + hubType.Name });
				return;
			}

			object result;

			try {
				var parameters = method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
				var instance = CreateHub(hubType, hub, context.Request, context.Request.QueryString["connectionId"]);

				if (((HubPipeline)GlobalHost.HubPipeline).Modules.Any(m => !m.AuthorizeInvoke(new HubIncomingInvokerContext(instance)))) {
					WriteJson(context.Response, 403, new { error = "Forbidden" });
					return;
				}

				result = method.Invoke(instance, parameters);

				var task = result as Task;

				if (task != null) {
					await task;
					result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task, null) : null;
				}
			}
			catch (Exception e) {
				// The exception's own message always goes back in this stub. SignalR sends it only
				// when detailed errors are enabled or the exception is a HubException.
				var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				WriteJson(context.Response, 500, new { error = error.Message });
				return;
			}

			WriteJson(context.Response, 200, new { result = result });
		}

		static IHub CreateHub(Type hubType, HubContext hub, HttpListenerRequest request, string connectionId)
		{
			var instance = (IHub)Activator.CreateInstance(hubType);

			instance.Context = new HubCallerContext(new Request(request), connectionId);
			instance.Groups = hub;

			return instance;
		}

		/// <summary>
		/// The non-abstract hub class of that name (case ignored) in the loaded assemblies.
		/// </summary>
		static Type FindHub(string name)
		{
			Type found;

			if (hubTypes.TryGetValue(name, out found)) {
				return found;
			}

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;

				try {
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e) {
					types = e.Types.Where(t => t != null).ToArray();
				}

				// Hubs match only by class name here. SignalR also resolves a hub by its [HubName]
				// attribute.
				found = types.FirstOrDefault(t => typeof(IHub).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

				if (found != null) {
					return hubTypes.GetOrAdd(name, found);
				}
			}

			return null;
		}

		static void WriteJson(HttpListenerResponse response, int statusCode, object value)
		{
			var bytes = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(value));

			response.StatusCode = statusCode;
			response.ContentType = "application/json; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		/// <summary>
		/// Closes the connections this dispatcher serves.
		/// </summary>
		public void Dispose()
		{
			foreach (var connection in open.Keys.ToList()) {
				connection.Close();
			}
		}

		class Request : IRequest
		{
			public Request(HttpListenerRequest request)
			{
				Cookies = new Dictionary<string, Cookie>();

				foreach (Cookie cookie in request.Cookies) {
					if (!Cookies.ContainsKey(cookie.Name)) {
						Cookies.Add(cookie.Name, cookie);
					}
				}
			}

			public IDictionary<string, Cookie> Cookies { get; private set; }
		}
	}
}
