using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.CommServer
{
   /// <summary>
   /// Sends a command that overrides a reader behavior
   /// </summary>
   public class ReaderBehaviorOverrideCommand: CommandBase
   {
      /// <summary>
      /// Gets the Command identifer.
      /// </summary>
      public override byte CommandIdentifier
      {
         get
         {
            return (byte)this.PacketType;
         }
      }

      /// <summary>
      /// This is a command
      /// </summary>
      public override bool IsAcknowledgement
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// Returns true to indicate that this command should not be considered complete until
      /// a response from the panel and having the appropriate success or failure payload
      /// causeSessionResult to return
      /// </summary>
      public override bool RequiresReponse
      {
         get
         {
            return true;
         }
      }

      /// <summary>
      /// Success response is SERIAL_PANEL_PACKET_TYPE_GENERAL_COMMAND_RESPONSE if the command has no errors
      /// </summary>
      public override PanelPacketType? SuccessResponse
      {
         get
         {
            return PanelPacketType.GeneralCommand_Ack;
         }
      }

      /// <summary>
      /// Failed response is null for we can't return one because of lack of CommandType (that vary)
      /// </summary>
      public override PanelPacketType? FailedResponse
      {
         get
         {
            return null;
         }
      }

      /// <summary>
      /// This is a general command
      /// </summary>
      public override ServerPacketType PacketType
      {
         get
         {
            return ServerPacketType.GeneralCommand;
         }
      }

      private uint panelId;
      /// <summary>
      /// Panel ID
      /// </summary>
      public override uint PanelId
      {
         get
         {
            return this.panelId;
         }
         set
         {
            this.panelId = value;
         }
      }

      /// <summary>
      /// All commands have ID byte
      /// </summary>
      public override bool HasIDByte
      {
         get
         {
            return true;
         }
      }

      /// <summary>
      /// Gets or sets the behavior to override
      /// </summary>
      public ReaderBehaviorOverrides Behavior
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets whether the override is stopped
      /// </summary>
      public bool IsStop
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the reader index
      /// </summary>
      public byte ReaderIndex
      {
         get;
         set;
      }

      /// <summary>
      /// This class Constructor
      /// </summary>
      /// <param name="panelId">Panel where processing will occur</param>
      public ReaderBehaviorOverrideCommand(uint panelId)
         : base(panelId)
      {
      }

      /// <summary>
      /// Panel id, reader and behaviour are set together. The stop flag defaults to false.
      /// </summary>
      public ReaderBehaviorOverrideCommand(uint panelId, byte readerIndex, ReaderBehaviorOverrides behavior, bool stop = false)
         : base(panelId)
      {
         this.Behavior = behavior;
         this.IsStop = stop;
         this.ReaderIndex = readerIndex;
      }

      /// <summary>
      /// Behavior is left at the enum's default value (zero) for this overload.
      /// </summary>
      public ReaderBehaviorOverrideCommand(uint panelId, byte readerIndex, bool stop = false)
         : base(panelId)
      {
         this.IsStop = stop;
         this.ReaderIndex = readerIndex;
      }

      #region Methods

      /// <summary>
      /// Rerieves the Command Payload
      /// </summary>
      /// <param name="session">Panel session</param>
      /// <returns>Collection of TablePackets</returns>
      public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
      {
         List<TablePacket> packets = new List<TablePacket>();

         // The payload is sent as a single table packet whose success reply is the general command
         // response. There is no distinct failure packet type.
         TablePacket panelRequest = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
         byte[] commandBuffer = new byte[8];

         // Add the cmd
         byte overrideBehavior = (byte)this.Behavior;
         // The payload is 8 bytes: type 3, start or stop flag, reader index, the behaviour in
         // bytes 3 and 4, then three zero bytes.
         commandBuffer[0] = 3; //Reader behavior
         // When IsStop is true this byte is 0; otherwise it is 1.
         commandBuffer[1] = (byte)(this.IsStop? 0 : 1); //toggle type (stop or play)
         commandBuffer[2] = this.ReaderIndex;
         // overrideBehavior is already a single byte, so shifting it right by 8 always gives 0.
         // Byte 4 therefore stays 0, and behaviour values above 255 are truncated.
         commandBuffer[3] = (byte)overrideBehavior;
         commandBuffer[4] = (byte)(overrideBehavior >> 8);
         commandBuffer[5] = 0;
         commandBuffer[6] = 0;
         commandBuffer[7] = 0;

         panelRequest.InitPayloadBuffer(0, (ushort)commandBuffer.Length);
         panelRequest.SetPayload(commandBuffer);
         packets.Add(panelRequest);

         return packets;
      }

      #endregion
   }
}
