/*
 * Holds one outgoing packet for a panel: its packet type, the panel reply types that count as
 * success or failure, bank, sector and packet numbers, and a byte buffer. The buffer is either
 * passed to the internal constructor or sized by InitPayloadBuffer and then filled by
 * SetPayloadHeader and SetPayload. Those two copy to offsets fixed by the sizes stored in
 * InitPayloadBuffer, so it must be called first. GetBytes serializes the packet in the old or new
 * frame layout, as the session selects. The new layout can prepend an id byte and encrypt the
 * body.
 */
using System;
using System.IO;
using System.Linq;
using ProtectorNet.ByteTools;

namespace ProtectorNet.CommServer
{
	#region Classes

	public class TablePacket
	{
		private int payloadHeaderSize;
		private int payloadSize;

		#region Properties

		public uint BankNumber { get; private set; }
		public uint SectorNumber { get; private set; }
		public uint PacketNumber { get; private set; }

		public byte[] PacketData { get; private set; }
		public int PacketSize
		{
			get { return PacketData.Count(); }
		}

		public ServerPacketType PacketType { get; private set; }
		public PanelPacketType? SuccessfullResponse { get; private set; }
		public PanelPacketType? FailedResponse { get; private set; }

		public bool RequiresReponse
		{
			get
			{
				// A reply is expected as soon as either reply type is set, even if the other is
				// null.
				if (SuccessfullResponse != null || FailedResponse != null)
				{ return true; }
				else { return false; }
			}
		}

		public uint PanelId { get; private set; }

		public ServerCommand AssocaitedCommand { get; set; }
		public bool AcknowledgementReceived { get; set; }
		public bool? WasSuccessful { get; internal set; }

		#endregion

		#region Constructors

		public TablePacket(uint panelId, ServerPacketType packetType, PanelPacketType? successfullResponse = null, PanelPacketType? failedResponse = null, uint packetNumber = 0x01)
		{
			PanelId = panelId;
			PacketType = packetType;
			SuccessfullResponse = successfullResponse;
			FailedResponse = failedResponse;
			PacketNumber = packetNumber;
			// An empty array rather than null, so PacketSize gives 0 until a buffer is set.
			PacketData = new byte[] { };
		}

		internal TablePacket(byte[] packetData, uint bankNumber, uint sectorNumber, uint panelId, ServerPacketType packetType, PanelPacketType? successfullResponse = null, PanelPacketType? failedResponse = null, uint packetNumber = 0x01)
		{
			PacketData = packetData;
			BankNumber = bankNumber;
			SectorNumber = sectorNumber;
			PanelId = panelId;
			PacketType = packetType;
			SuccessfullResponse = successfullResponse;
			FailedResponse = failedResponse;
			PacketNumber = packetNumber;
		}

		#endregion

		#region Methods

		public void InitPayloadBuffer(int payloadHeaderSize, int payloadSize)
		{
			this.payloadHeaderSize = payloadHeaderSize;
			this.payloadSize = payloadSize;

			// Replaces any earlier buffer with a zero-filled one. For example, header size 4 and
			// payload size 10 give 14 bytes, with the payload starting at offset 4.
			PacketData = new byte[payloadHeaderSize + payloadSize];
		}

		public void SetPacketIdentifiers(uint packetNumber, uint bankNumber, uint sectorNumber)
		{
			PacketNumber = packetNumber;
			BankNumber = bankNumber;
			SectorNumber = sectorNumber;
		}

		public void SetPayloadHeader(byte[] payloadHeaderBytes)
		{
			// A shorter header is accepted and the remaining header bytes stay zero. Before
			// InitPayloadBuffer the stored size is 0, so any non-empty header throws.
			if (payloadHeaderBytes.Length > payloadHeaderSize)
			{ throw new InvalidOperationException(string.Format("Specified payload header contains {0} bytes exceeding the size of the buffer {1} bytes", payloadHeaderBytes.Length, payloadHeaderSize)); }

			Array.Copy(payloadHeaderBytes, 0, PacketData, 0, payloadHeaderBytes.Length);
		}

		public void SetPayload(byte[] payloadBytes)
		{
			if (payloadBytes.Length > payloadSize)
			{ throw new InvalidOperationException(string.Format("Specified payload contains {0} bytes exceeding the size of the buffer {1} bytes", payloadBytes.Length, payloadSize)); }

			// The payload lands right after the header region, whatever header bytes were actually
			// written.
			Array.Copy(payloadBytes, 0, PacketData, payloadHeaderSize, payloadBytes.Length);
		}

		public byte[] GetBytes(IPanelSession session, byte? idNumber = null)
		{
			if (session.IsNewFormat)
			{ return GetNewFormatBytes(session, idNumber); }
			else
			{ return GetOldFormatBytes(session); }
		}

		private byte[] GetOldFormatBytes(IPanelSession session)
		{
			using (var mstr = new MemoryStream())
			{
				ByteWriter.WriteTo(this, mstr,
					true,
					writer =>
					{
						// The old layout is start byte, type byte, panel id, data length and then
						// the data. It ignores idNumber and never encrypts.
						writer.WriteByte(0x5A); // Start
						writer.WriteByte((byte)PacketType); // Packet Type
						writer.WriteInt(PanelId); // Panel Id

						writer.WriteShort(PacketData != null ? PacketData.Length : 0); // Length
						if (PacketData != null && PacketData.Length > 0)
						{ writer.WriteBytes(PacketData); }
					});

				return mstr.ToArray();
			}
		}

		private byte[] GetNewFormatBytes(IPanelSession session, byte? idNumber)
		{
			// AssocaitedCommand is read in both branches below, so it must be set before GetBytes
			// runs on a new-format session.
			var numOfDataByte = PacketData != null ? PacketData.Length : 0;

			using (var mstr = new MemoryStream())
			{
				ByteWriter.WriteTo(this, mstr,
					true,
					writer =>
					{
						writer.WriteByte(0x5A); // Start

						// Login and prelogin acknowledgement types are sent in plain form even on
						// an encrypted session.
						if (session.IsEncypted && PacketType != ServerPacketType.Login_Ack && PacketType != ServerPacketType.Login_Ack_With_Time && PacketType != ServerPacketType.Prelogin_Ack && PacketType != ServerPacketType.Prelogin_Error_Ack && PacketType != ServerPacketType.Prelogin_Nack)
						{
							// In encrypted frames 0xFA stands where the type byte would be. The
							// real type is passed to EncryptPacket instead.
							writer.WriteByte(0xFA); // Encrypted modifier

							// Encrypt data
							var len = numOfDataByte;
							// The id byte is added only when the command requires one and a value
							// was given. For example, 5 data bytes with an id give 6 bytes to
							// encrypt.
							if (AssocaitedCommand.RequiresId && idNumber != null)
							{ len++; }

							var bytesToEncrypt = new byte[len];

							// Write Data Bytes
							if (AssocaitedCommand.RequiresId && idNumber != null)
							{
								bytesToEncrypt[0] = idNumber.Value;

								Array.Copy(PacketData, 0, bytesToEncrypt, 1, PacketData.Length);
							}
							else
							{ Array.Copy(PacketData, 0, bytesToEncrypt, 0, PacketData.Length); }

							int encryptedLen;
							var encryptedBytes = EncryptionHelper.EncryptPacket(PacketType, bytesToEncrypt, session.SessionId, session.EncryptionKey, out encryptedLen);

							writer.WriteInt(PanelId); // Panel Id

							// The length field carries the encrypted length that EncryptPacket
							// reports, not the plain data length.
							writer.WriteShort(encryptedLen); // Length
							writer.WriteBytes(encryptedBytes);
						}
						else
						{
							writer.WriteByte((byte)PacketType); // Packet Type

							// Write Data Bytes
							var len = numOfDataByte;
							// The plain length also counts the id byte. For example, 5 data bytes
							// plus an id give a length of 6, and the id byte is written before the
							// data.
							if (AssocaitedCommand.RequiresId && idNumber != null)
							{ len++; }

							writer.WriteInt(PanelId); // Panel Id
							writer.WriteShort(len); // Length

							if (AssocaitedCommand.RequiresId && idNumber != null)
							{ writer.WriteByte(idNumber.Value); }

							if (PacketData != null && PacketData.Length > 0)
							{ writer.WriteBytes(PacketData); }
						}
					});

				return mstr.ToArray();
			}
		}

		#endregion
	}

	#endregion
}
