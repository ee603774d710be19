/*
 * Builds the server's acknowledgement of a panel login, which expects no reply. The payload is
 * whatever ByteTools.ByteWriter.WriteTo writes to a memory stream for this command. When the
 * session is encrypted, the callback also writes the session ID passed through
 * EncryptionHelper.CipherSessionNumber. The bytes are copied out and sent as one TablePacket.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using ProtectorNet.ByteTools;

namespace ProtectorNet.CommServer
{
    public class LoginAcknowledgeCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte { get { return false; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return true; } }
        public override bool RequiresReponse { get { return false; } }
        public override PanelPacketType? SuccessResponse { get { return null; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.Login_Ack; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        public LoginAcknowledgeCommand(uint panelId) : base (panelId)
        {
            this.PanelId = panelId;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            using (var stream = new MemoryStream())
            {
                ProtectorNet.ByteTools.ByteWriter.WriteTo(this, stream, true, (writer) =>
                {
                    // Only encrypted sessions get the enciphered session number; plain sessions
                    // get just what WriteTo itself writes.
                    if (session.IsEncypted) {
                        writer.WriteUInt(EncryptionHelper.CipherSessionNumber(session.SessionId));
                    }
                });

                var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

                // ToArray copies the bytes while the stream is still open inside the using block.
                byte[] payloadBytes = stream.ToArray();

                packet.InitPayloadBuffer(0, payloadBytes.Length);
                packet.SetPayload(payloadBytes);

                return new List<TablePacket> { packet };
            }
        }
    }
}
