/*
 * Runs an OWIN web app for real-time traffic on every host name over HTTPS at '/rt' on the
 * configured port, started and stopped as an app component.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting;
using ProtectorNet.Resources;
using ProtectorNet.StartupHelpers;

namespace ProtectorNet.RealTime
{
	public class RealtimeServerManager : IRealtimeServerManager, IAppComponent
	{
		public bool IsRunning { get; private set; }
		public string Description { get { return WardenResource.ComponentRealtime; } }

		IDisposable signalRInstance;

		public Task Start()
		{
			if (IsRunning) {
				// Calling Start while running returns a finished task and starts nothing.
				return Task.FromResult(false);
			}

			return Task.Factory.StartNew(() => {
				var webSettings = WebServerRegistryManager.WebServerSettings;
				
				signalRInstance = WebApp.Start(string.Format("https://*:{0}/rt", webSettings.HostPort));
				IsRunning = true;
			});
		}

		public Task Stop()
		{
			try {
				signalRInstance.Dispose();
			}
			catch {}

			IsRunning = false;

			return Task.FromResult(false);
		}

		public void Dispose()
		{
			if (signalRInstance != null) {
				signalRInstance.Dispose();
			}
		}
	}
}
