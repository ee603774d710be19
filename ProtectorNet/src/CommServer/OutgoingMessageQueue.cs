using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using ProtectorNet.Resources;

namespace ProtectorNet.CommServer
{
	/// <summary>
	/// Holds outgoing packets for one panel and sends them one at a time. Each packet that requires
	/// a response blocks the next one until an ack or nack arrives or the timer fires.
	/// </summary>
	public class OutgoingMessageQueue : IDisposable
	{
		public event EventHandler<CommandCompletedEventArgs> CommandCompleted;
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(OutgoingMessageQueue));
		/// <summary>
		/// New packets are refused with TooManyCommandsInQue once the queue already holds this
		/// many.
		/// </summary>
		public const int MaxInQueue = 500000;
		/// <summary>
		/// Used as both the first delay and the repeat period of the resend timer, and as the
		/// TryTake timeout when dequeuing.
		/// </summary>
		public const int TimeBeforeCommandExpires = 10000;     //amount of time in ms that we will wait until we try to resend the command
		public const int DelayBetweenSequentialCommands = 500; //amount of time in ms between the sending of two consecutive commands (Done to give the hardware time to respond to the frst packets without having to worry about overlapping TCP Streams
		Timer timeoutTimer = null;

		private byte packetIdNumber = 1;
		private object packetIdLock = new Object();
		const int MaxAttemptsForNacks = 2;

		private int currentAttempts = 0;
		private bool isPendingResponse = false;
		private bool isSending = false;
		private bool lastCommandTimedOut = false;

		/// <summary>
		/// Derived from waitingOnResponseFor, not from isPendingResponse. On the ignored-resend
		/// path the two flags can disagree.
		/// </summary>
		public bool IsPendingResponse { get { if (waitingOnResponseFor == null) { return false; } return true; } }

		IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>(true);

		#region Sync Members
		/// <summary>
		/// Held while a packet is queued, a response is handled or the resend timer fires, so the
		/// flags below change on one thread at a time and only one of them sends.
		/// </summary>
		private SemaphoreSlim _queLock = new SemaphoreSlim(1, 1);
		#endregion

		/// <summary>
		/// A FIFO Queue of Packet Pieces which are waiting to be sent to the Panel
		/// </summary>
		private BlockingCollection<TablePacket> queue = null;

		/// <summary>
		/// The Panel Session that this Queue is associated with
		/// </summary>
		public PanelSession Panel { get; private set; }

		/// <summary>
		/// The packet that we are curretly waiting on a response for
		/// </summary>
		private TablePacket waitingOnResponseFor = null;

		/// <summary>
		/// Checked by the timer callback, so a tick that arrives after TearDownTimer has set this
		/// false does nothing.
		/// </summary>
		public bool CanTimeOut {get; private set; }

		public OutgoingMessageQueue(PanelSession panel)
		{
			this.Panel = panel;
			this.queue = new System.Collections.Concurrent.BlockingCollection<TablePacket>();
		}

		private byte GetNextPacketId()
		{
			lock(packetIdLock)
			{
				// Ids run 2 through 255 and then wrap to 1. The first id returned is 2 because the
				// counter starts at 1 and is incremented before it is returned. After 255 the next
				// id is 1.
				if(this.packetIdNumber > 254)
				{
					this.packetIdNumber = 1;
				}
				else
				{
					this.packetIdNumber++;
				}
				return this.packetIdNumber;
			}
		}

		/// <summary>
		/// Queue the packets of a particular command
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		public async Task<CommandDeniedReason> QueCommand(ICommand command)
		{
			// Every packet of the command shares one ServerCommand. This lets
			// AllPiecesAcknowledged see all the pieces when a later ack arrives.
			var serverCommand = command.ToServerCommand(this.Panel);
			foreach (var packet in serverCommand.Packets)
			{
				packet.AssocaitedCommand = serverCommand;
				// Queuing stops at the first denied packet and returns its reason. Packets already
				// queued before it stay in the queue.
				var result = await this.QueCommand(packet);
				if(result != CommandDeniedReason.Success)
					return result;
			}
			return CommandDeniedReason.Success;
		}

		/// <summary>
		/// If we aren't currently awaiting a response for another command/packet sends the packet
		/// Otherwise it places the packet onto a FIFO que for subsequent sending
		/// </summary>
		/// <param name="outgoingPacket"></param>
		/// <returns></returns>
		private async Task<CommandDeniedReason> QueCommand(TablePacket outgoingPacket)
		{
			try
			{
				//Check if we can accept the command
				if (this.Panel.SendArgs.AcceptSocket == null || !this.Panel.SendArgs.AcceptSocket.Connected)
				{
					return CommandDeniedReason.PanelDisconnected;
				}
				if(this.queue.Count >= MaxInQueue)
				{
					return CommandDeniedReason.TooManyCommandsInQue;
				}
				//Add to the queue
				await this._queLock.WaitAsync();
				try
				{
					this.queue.Add(outgoingPacket);
					// A send is started only when this packet is the only one queued and nothing is in
					// flight. In every other case the ack handler or the send chain will reach it
					// later.
					if (this.isPendingResponse == false && this.isSending == false && this.queue.Count == 1)
					{
						await this.SendNextCommandPiece();
					}
				}
				finally
				{
					this._queLock.Release();
				}
				return CommandDeniedReason.Success;
			}
			catch(Exception ex)
			{
				log.Error("Error queing command", ex);
				return CommandDeniedReason.UnknownError;
			}
			
		}

		/// <summary>
		/// This is async void because a timer callback cannot await, so an exception from the
		/// resend is caught and logged here, as no caller would observe it.
		/// </summary>
		private async void TTLTimerElapsed(object state)
		{
			await this._queLock.WaitAsync();
			try
			{
				if(this.CanTimeOut)
				{
					this.lastCommandTimedOut = true;
					if (this.Panel.SendArgs.AcceptSocket != null && this.Panel.SendArgs.AcceptSocket.Connected)
						await this.SendNextCommandPiece(true);
					else
						this.TearDownTimer();
				}
			}
			catch(Exception ex)
			{
				log.Error("Error resending command", ex);
			}
			finally
			{
				this._queLock.Release();
			}
			
		}

		private async Task SendNextCommandPiece(bool shouldResend = false, TablePacket command = null)
		{
			//This should never happend, if it does throw an exception
			if (isPendingResponse && !shouldResend && command == null)
				throw new InvalidOperationException("Cannot Send Another Piece as long as a response is pending");
			if (isSending)
				throw new InvalidOperationException("Attempt was made to send multiple command pieces at the same time");

			//Startup synchronization and clean up previous timers if needed
			this.isSending = true;
			// Disposing the old timer first keeps two timers from driving resends for the same
			// packet.
			this.TearDownTimer();

			TablePacket toSend = null;
			//If we have something queued that timed out fail over to that for immediate re-send
			if (waitingOnResponseFor != null && lastCommandTimedOut)
			{
				// Sent again below, with the timer armed anew.
				toSend = waitingOnResponseFor;
			}
			//Else if this is not a resend and we are still waiting on a response, don't bother
			else if (!shouldResend && waitingOnResponseFor != null && !lastCommandTimedOut)
			{
				// This early return leaves isSending set to true. The next call to this method
				// will then throw.
				return;
			}
			//There are honestly no packets to send, cleanup and exit
			else if (this.queue.Count == 0)
			{
				this.isSending = false;
				return;
			}
			else
			{
				// ElementAt enumerates the collection. It throws if the queue emptied between the
				// Count check and this read.
				TablePacket packet = this.queue.ElementAt(0);
				//Dont dequeue on a ttl re-send
				if(!shouldResend)
				{
					// TryTake waits up to TimeBeforeCommandExpires (10000 ms) for an item before it
					// gives up.
					if (this.queue.TryTake(out packet, OutgoingMessageQueue.TimeBeforeCommandExpires) == true)
					{
						toSend = packet;
					}
					else
					{
						//This should never happen, If it does create a detailed exception explaining the problem
						throw new InvalidOperationException("Unable to remove sent command from queue. Most likely cause is a thread dead lock.");
					}
				}
				//If it is a re-send just pull the packet from the queue again and send it, this doesn't change the position of the object in the queue
				else
					toSend = packet;
			}
			
			if(toSend != null)
			{
				// The packet id is taken only for commands that require one. Other commands send
				// with a null id and do not advance the counter.
				var outgoingData = toSend.GetBytes(this.Panel, toSend.AssocaitedCommand.RequiresId ? (byte?)this.GetNextPacketId() : null);
				log.DebugFormat("Panel:{0} Sending Command of Type: {1}", this.Panel.GlobalIdentifier, toSend.PacketType);

				// Realtime Notify ===========================================================================================
				var tableType = this.GetTableDescriptionFromCommand(toSend.PacketType);
				// Progress is reported only for the table-update packet types listed in
				// GetTableDescriptionFromCommand. All other types map to null.
				if (!string.IsNullOrEmpty(tableType))
				{
					await this.realtimeReporter.TableUpdateStatus(
						this.Panel,
						this.Panel.CustomerId,
						this.Panel.PartitionId,
						this.Panel.MacAddress.ToUpper(),
						string.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableSending, tableType),
						false);
				}
				// ===========================================================================================================


				if (toSend.RequiresReponse)
				{
					// The waiting state is set before the await, so a fast ack can already find
					// waitingOnResponseFor set.
					this.isPendingResponse = true;
					this.waitingOnResponseFor = toSend;
					try
					{
						await this.Panel.Server.StartSend(this.Panel.SendArgs, outgoingData);
					}
					catch
					{
						// A send that throws leaves nothing in flight or awaited, so the next packet
						// is not held behind it.
						this.isSending = false;
						this.isPendingResponse = false;
						this.waitingOnResponseFor = null;
						throw;
					}
					this.isSending = false;
					// The timer is armed only after the send completes. Its 10000 ms period counts
					// from the end of the send, not from when the send began.
					this.timeoutTimer = new Timer(this.TTLTimerElapsed, this, TimeBeforeCommandExpires, TimeBeforeCommandExpires);
					this.CanTimeOut = true;
				}
				else
				{
					this.isPendingResponse = false;
					//Set it to sent straight away
					toSend.AcknowledgementReceived = true;
					try
					{
						await this.Panel.Server.StartSend(this.Panel.SendArgs, outgoingData);
					}
					catch
					{
						this.isSending = false;
						throw;
					}
					this.isSending = false;
					// Packets that need no ack are sent back to back through recursion. A long run
					// of such packets nests one call deep for each packet.
					await this.SendNextCommandPiece();
				}
			}
			else
			{
				waitingOnResponseFor = null;
				isSending = false;
				if (queue.Count > 0)
				{
					log.WarnFormat("Failed to dequeue next packet. Packets in queue: {0}", queue.Count);
				}
			}
		}

		/// <summary>
		/// This should be called to notify when a response has been recieved
		/// </summary>
		/// <param name="packetType"></param>
		/// <returns></returns>
		public async Task ReceivedResponseFor(PanelPacketType packetType )
		{
			log.DebugFormat("Received Response of Type {0}", packetType);

			//Force Error Packet to go back to PanelDeviceManager rather than being acknowledged and tossed here
			if(packetType == PanelPacketType.Error2_Ack)
			{
				log.Error("Receiving Error2_Ack From Panel");
				bool result = this.IsPendingResponse;
			}
			else if(!this.IsPendingResponse)
			{
				log.Error(string.Format("Not Currently Waiting on any responses but received response of type {0}", packetType));
				throw new InvalidOperationException(string.Format("Not Currently Waiting on any responses but received response of type {0}", packetType));
			}
			else if(!waitingOnResponseFor.RequiresReponse)
			{
				log.Error(string.Format("Last command sent doesn't require a response something has gone wrong", packetType));
				throw new InvalidOperationException("Last command sent doesn't require a response something has gone wrong");
			}
			//Response is in the positive direction based on what the packet we are waiting on says it is supposed to be
			else if (waitingOnResponseFor.SuccessfullResponse == packetType)
			{
				await this.AcceptPacketResult(true);
			}
			else if (waitingOnResponseFor.FailedResponse == packetType)
			{
				log.Warn(string.Format("Received a Nack Response From Panel For Packet Type {0}.", packetType, currentAttempts));
				await this.AcceptPacketResult(false);
			}
			//Error - This is not good, The packet we got responsed telling us we succeeded or failed isn't the packet type we have been waiting on, This should not happen
			else
			{
				log.ErrorFormat("{0} supports response types of [{1},{2}] but received response of type {3}",
					waitingOnResponseFor.PacketType, waitingOnResponseFor.SuccessfullResponse, waitingOnResponseFor.FailedResponse, packetType);
				throw new InvalidOperationException(string.Format("{0} supports response types of [{1},{2}] but received response of type {3}",
					waitingOnResponseFor.PacketType, waitingOnResponseFor.SuccessfullResponse, waitingOnResponseFor.FailedResponse, packetType));
			}
		}

		private async Task AcceptPacketResult(bool result)
		{
			await this._queLock.WaitAsync();
			try
			{
				//Merk the packet as sent or not depending on the result
				waitingOnResponseFor.AcknowledgementReceived = true;
				waitingOnResponseFor.WasSuccessful = result;

				// Success is reported only once every piece of the command is acknowledged. A failed
				// piece reports failure right away, and the remaining pieces of that command are still
				// sent.
				if(waitingOnResponseFor.WasSuccessful == true && waitingOnResponseFor.AssocaitedCommand.AllPiecesAcknowledged)
					this.RaiseCommandCompletedEvent(waitingOnResponseFor.AssocaitedCommand);
				else if(waitingOnResponseFor.WasSuccessful == false)
					this.RaiseCommandCompletedEvent(waitingOnResponseFor.AssocaitedCommand, "Failure to Send Packet in Command");

				//Unlock status
				this.waitingOnResponseFor = null;
				this.isPendingResponse = false;
				this.TearDownTimer();

				this.isSending = false;
				await this.SendNextCommandPiece();
			}
			finally
			{
				this._queLock.Release();
			}
		}
		
		/// <summary>
		/// Returns a string that describes the generic name of each table/device based on the 
		/// command that it gets passed
		/// </summary>
		/// <param name="commandType"></param>
		/// <returns></returns>
		private string GetTableDescriptionFromCommand(ServerPacketType commandType)
		{
			string retval = null;
			switch (commandType)
			{
				case ServerPacketType.UpdateFlashDoorCfgTable:
					retval = "Door Configuration Table";
					break;
				case ServerPacketType.UpdateFlashDoorHgTable:
					retval = "Door Holiday Group Configuration Table";
					break;
				case ServerPacketType.UpdateFlashDoorHtzTable:
					retval = "Door Holiday Time Zone Configuration Table";
					break;
				case ServerPacketType.UpdateFlashDoorOtzTable:
					retval = "Door One Time Time Zone Configuration Table";
					break;
				case ServerPacketType.UpdateFlashDoorTzTable:
					retval = "Door Time Zone Configuration Table";
					break;
				case ServerPacketType.UpdateFlashIOCfgTable:
					retval = "IO Configuraiton Table";
					break;
				case ServerPacketType.UpdateFlashPanelCfgTable:
					retval = "Panel Configuration Table";
					break;
				case ServerPacketType.UpdateFlashReaderCfgTable:
					retval = "Reader Configuration Table";
					break;
				case ServerPacketType.UpdateFlashUserHgTable:
					retval = "User Holiday Group Configuration Table";
					break;
				case ServerPacketType.UpdateFlashUserHtzTable:
					retval = "User Holiday Time Zone Configuration Table";
					break;
				case ServerPacketType.UpdateFlashUserNameTable:
					retval = "User Name Configuration Table";
					break;
				case ServerPacketType.UpdateFlashUserTable:
					retval = "User Configuration Table";
					break;
				case ServerPacketType.UpdateFlashUserTzTable:
					retval = "User Time Zone Table";
					break;
				case ServerPacketType.UpdateFlashDeviceCfgBundleTable:
					retval = "Elevator Table";
					break;
				default:
					break;
			}
			return retval;
		}

		public void Dispose()
		{
			this.TearDownTimer();
		}

		/// <summary>
		/// Any exception from Dispose is swallowed, so teardown always leaves the timer null and
		/// CanTimeOut false.
		/// </summary>
		private void TearDownTimer()
		{
			this.CanTimeOut = false;
			if(this.timeoutTimer != null)
			{
				try
				{
					this.timeoutTimer.Dispose();
				}
				catch(Exception)
				{
				}
				finally
				{
					this.timeoutTimer = null;
				}
			}
		}

		/// <summary>
		/// The event is raised synchronously on the thread that handled the response. A handler
		/// that throws stops the next packet from being sent.
		/// </summary>
		private void RaiseCommandCompletedEvent(ServerCommand command, string failureMessage = null)
		{
			if(this.CommandCompleted != null)
			{
				CommandCompletedEventArgs args = null;
				if (string.IsNullOrEmpty(failureMessage))
					args = CommandCompletedEventArgs.Success(this.Panel, command, DateTime.UtcNow);
				else
					args = CommandCompletedEventArgs.Failure(this.Panel, command, DateTime.UtcNow, failureMessage);

				this.CommandCompleted(this, args);
			}
		}
	}
}
