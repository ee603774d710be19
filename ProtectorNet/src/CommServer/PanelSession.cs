/*
 * Keeps the state of one panel connection: its socket event args, an outgoing message queue and an
 * activity timer. The timer stays off until MarkAsActive receives a nonzero session ID. It is then
 * armed, and the queue's CommandCompleted is relayed as this session's CommandCompleted. Each tick
 * compares the last contact time with the configured auto-disconnect limit and raises
 * ActivityTimeout once it is exceeded. Send and ReceivedPacket pass commands and responses to the
 * queue.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
	public class PanelSession : IPanelSession, IDisposable, ITenantConfig, ICloneable
	{
		/// <summary>
		/// ShouldSyncTime becomes true once KeepAliveCount reaches 1000.
		/// </summary>
		private const int NumberOfKeepAlivesBeforeTimeSync = 1000;
		private SocketAsyncEventArgs receiveArgs;
		private SocketAsyncEventArgs sendArgs;
		private OutgoingMessageQueue outgoingMessageQueue;
		private Timer activityTimer;
		/// <summary>
		/// Null means no contact is being tracked, and timer ticks then return without timing out.
		/// </summary>
		private DateTime? lastContact = null;
		private bool active = false;

		public int CustomerId { get; set; }
		public int PartitionId { get; set; }
		public int SiteId { get; set; }
		public PanelModel PanelModel { get; set; }
		public FirmwareVersion Version { get; set; }
		public bool IsEncypted { get; set; }
		public byte[] EncryptionKey { get; set; }
		public string NewKey { get; set; }
		public bool IsNewFormat { get; set; }
		public string IpAddress { get; set; }
		public int KeepAliveCount { get; set; }
		public TimeZoneInfo TimeZoneInfo { get; set; }

		public bool FirmwareCurrent
		{
			get
			{
				FirmwareVersion minFirmwareVersion = SystemLimitations.FirmwareLimitations.MinFirmwareVersionFor(this.PanelModel.FirmwareDeviceType);
				// Negating "less than" makes a version equal to the minimum count as current.
				return !(this.Version < minFirmwareVersion);
			}
		}

		public bool ShouldSyncTime
		{
			get { return this.KeepAliveCount >= NumberOfKeepAlivesBeforeTimeSync; }
		}

		internal event EventHandler<EventArgs> ActivityTimeout;
		internal event EventHandler<CommandCompletedEventArgs> CommandCompleted;

		public bool Active
		{
			get{ return active; }
		}

		public PanelSession(CommunicationServer server, SocketAsyncEventArgs receiveArgs, SocketAsyncEventArgs sendArgs)
		{
			// The AutoResetEvent starts signaled, so the first wait on Reset passes at once.
			this.Reset = new AutoResetEvent(true);
			this.Server = server;
			this.receiveArgs = receiveArgs;
			this.sendArgs = sendArgs;
			this.SessionId = 0;

			this.outgoingMessageQueue = new OutgoingMessageQueue(this);
			// Infinite due time and period keep the timer silent until MarkAsActive arms it.
			this.activityTimer = new Timer(ActivityTimerElapsed, this,Timeout.Infinite, Timeout.Infinite);
		}

		public void UpdateLastContact()
		{
			lastContact = DateTime.UtcNow;
		}

		public void MarkAsActive(UInt16 sessionId)
		{
			// A session ID of 0 is rejected before any state changes.
			if(sessionId == 0)
			{
				throw new InvalidOperationException("Invalid Session ID Received for Panel");
			}

			this.active = true;
			this.UpdateLastContact();
			this.SessionId = sessionId;

			// Due time and period are both TimeToLiveInterval, so ticks repeat while the session
			// lives.
			activityTimer.Change(this.Server.Config.TimeToLiveInterval, this.Server.Config.TimeToLiveInterval);
			// Subscribing here rather than in the constructor means queue completions are relayed
			// only after activation.
			this.outgoingMessageQueue.CommandCompleted += OutgoingQue_CommandCompleted;
		}

		public void MarkAsInactive()
		{
			this.active = false;
			// With lastContact null, later ticks cannot time out; the next tick sees Active false
			// and stops the timer.
			this.lastContact = null;
			this.MacAddress = null;
			this.PanelId = 0;
		}

		protected void OutgoingQue_CommandCompleted(object sender, CommandCompletedEventArgs e)
		{
			// With no subscriber, the completion is dropped.
			if(CommandCompleted != null)
			{
				CommandCompleted(this, e);
			}
		}

		public async Task ReceivedPacket(PanelPacketType packetType)
		{
			await this.outgoingMessageQueue.ReceivedResponseFor(packetType);
		}

		public async Task Send(ICommand command)
		{
			await this.outgoingMessageQueue.QueCommand(command);
		}

		/// <summary>
		/// The commands are queued in order, each only after the previous QueCommand task has
		/// finished.
		/// </summary>
		public async Task ChainedSend(params ICommand[] commands)
		{
			foreach(var command in commands)
			{
				await this.Send(command);
			}
		}

		private void ActivityTimerElapsed(object stateInfo)
		{
			//we can't unregister the timer because because we might be inside the call back
			//however, we need to protect against the timer object being disposed.
			if(Active == false)
			{
				try
				{
					this.activityTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
					return;
				}
				catch(ObjectDisposedException)
				{
					//swallow
				}
			}

			// Reading the field once into a local keeps the null check and the subtraction on the
			// same value even if MarkAsInactive clears it meanwhile.
			DateTime? contact = lastContact;
			if(contact == null)
			{
				return;
			}

			// For example, with a limit of 60000 and last contact 61 s ago, 61000 > 60000 raises
			// ActivityTimeout. The event repeats on every tick until contact is updated.
			if((DateTime.UtcNow - contact.Value).TotalMilliseconds > Server.Config.TimeBeforeAutoDisconnect)
			{
				ClientTimedOut();
			}
		}

		private void ClientTimedOut()
		{
			if(ActivityTimeout != null)
			{
				ActivityTimeout(this, new EventArgs());
			}
		}

		public void Dispose()
		{
			// Each disposal has its own try, so a failure in one does not skip the rest.
			try
			{
				receiveArgs.Dispose();
			}
			catch
			{
				//We are diposing, don't throw exceptions.
			}

			try
			{
				sendArgs.Dispose();
			}
			catch
			{
				//We are diposing, don't throw exceptions.
			}

			try
			{
				outgoingMessageQueue.Dispose();
			}
			catch
			{
				//We are diposing, don't throw exceptions.
			}

			try
			{
				activityTimer.Dispose();
			}
			catch
			{
				//we are diposing, don't throw excpetions
				//the most likely cause is the callback can potentially be called after it is disposed.
			}
		}

		#region IPanelSession Members

		public SocketAsyncEventArgs ReceiveArgs
		{
			get{ return receiveArgs; }
			set { receiveArgs = value; }
		}

		public SocketAsyncEventArgs SendArgs
		{
			get{ return sendArgs; }
			set { sendArgs = value; }
		}

		public UInt32 PanelId { get; set; }
		public string MacAddress { get; set; }

		public UInt16 SessionId
		{
			get;
			private set;
		}

		public CommunicationServer Server
		{ get; set; }

		public string GlobalIdentifier
		{
			get
			{
				// The identifier is the MAC address, so it is null after MarkAsInactive.
				return this.MacAddress;
			}
		}

		public AutoResetEvent Reset
		{ get; set; }

		public MultiTenantConfigurationItem Tenant
		{ get; set; }

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// MemberwiseClone is shallow, so the clone shares the socket args, queue, timer and
			// Reset with this session.
			return MemberwiseClone();
		}

		#endregion

		#region ITenantConfig Members

		public string ConnectionName
		{
			// Tenant must be set before these properties are read, or a NullReferenceException
			// results.
			get { return Tenant.ConnectionString.ToString(); }
		}

		public string TenantId
		{
			get { return Tenant.Id.ToString(); } 
		}

		#endregion
	}
}
