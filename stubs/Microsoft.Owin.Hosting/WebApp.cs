// Stands in for OWIN's Microsoft.Owin.Hosting.WebApp (library not served). The callers start it with a
// url only and have no OWIN Startup class, so the one application this stand-in hosts is the SignalR hub
// endpoint (Microsoft.AspNet.SignalR.Hubs.HubDispatcher), served under the url's path.
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.Owin.Hosting
{
	public static class WebApp
	{
		/// <summary>
		/// Listens on the url (e.g. "https://*:8443/rt"; "*" or "+" for every host name) until the
		/// returned object is disposed.
		/// </summary>
		public static IDisposable Start(string url)
		{
			if (url == null) {
				throw new ArgumentNullException("url");
			}

			var hostStart = url.IndexOf("://", StringComparison.Ordinal) + 3;
			var pathStart = url.IndexOf('/', hostStart);
			var path = pathStart < 0 ? "/" : url.Substring(pathStart);
			var listener = new HttpListener();

			listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
			listener.Start();

			return new Server(listener, new HubDispatcher(path));
		}

		class Server : IDisposable
		{
			readonly HttpListener listener;
			readonly HubDispatcher dispatcher;

			public Server(HttpListener listener, HubDispatcher dispatcher)
			{
				this.listener = listener;
				this.dispatcher = dispatcher;

				Task.Factory.StartNew(Listen, TaskCreationOptions.LongRunning);
			}

			void Listen()
			{
				while (listener.IsListening) {
					HttpListenerContext context;

					try {
						context = listener.GetContext();
					}
					catch (Exception) {
						// Stopped (disposed) or failed: no more requests.
						return;
					}

					Task.Run(() => dispatcher.ProcessRequest(context));
				}
			}

			public void Dispose()
			{
				dispatcher.Dispose();

				try {
					listener.Close();
				}
				catch (ObjectDisposedException) {
				}
			}
		}
	}
}
