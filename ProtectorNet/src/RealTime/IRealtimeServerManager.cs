using System;

namespace ProtectorNet.RealTime
{
	/// <summary>
	/// The component that hosts the realtime push endpoint.
	/// </summary>
	public interface IRealtimeServerManager : IAppComponent, IDisposable
	{
	}
}
