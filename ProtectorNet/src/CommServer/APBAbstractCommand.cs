using System;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
	/// <summary>
	/// Abstract APB Command.
	/// </summary>
   public abstract class APBAbstractCommand : CommandBase
   {
		#region Command Types
      /// <summary>
      /// These values are written as the first payload byte, so changing them changes what the
      /// panel receives.
      /// </summary>
      public enum ABPCommmandType : byte
      {
         Reset = 0,
         UserNewLocation = 4,
      }

      /// <summary>
      /// The panel id is kept here and also passed to the base constructor. The PanelId setter
      /// updates only this copy.
      /// </summary>
      private uint panelId;
		#endregion

		#region Methods
		/// <summary>
		/// Abstract method to construct output packets
		/// </summary>
		/// <param name="session">Panel Session</param>
		/// <returns>Output in a form of array of table packets</returns>
      public abstract override IEnumerable<TablePacket> GetPayloadData(IPanelSession session);
		#endregion

		#region Properties
		/// <summary>
		/// Gets the CommandIdentifer, which is apb command
		/// </summary>
      public override byte CommandIdentifier
      {
         get
         {
				return (byte)PacketType;
         }
      }

		/// <summary>
		/// Command is new command rather than acknowledgement
		/// </summary>
      public override bool IsAcknowledgement
      {
         get
         {
            return false;
         }
      }

		/// <summary>
		/// All APB commands require a reply from panel.
		/// </summary>
      public override bool RequiresReponse
      {
         get
         {
            return true;
         }
      }

		/// <summary>
		/// Successful response to all apb commands is 0XBE or APB_QUEUE_SUCCESS_RESPONSE
		/// </summary>
      public override PanelPacketType? SuccessResponse
      {
         get
         {
            return PanelPacketType.ApbCommand_Ack;
         }
      }

		/// <summary>
		/// Failure response to all apb commands is 0XBF
		/// </summary>
      public override PanelPacketType? FailedResponse
      {
         get
         {
            return PanelPacketType.ApbCommand_Nack;
         }
      }

		/// <summary>
		/// Standard is APB Command
		/// </summary>
      public override ServerPacketType PacketType
      {
         get
         {
            return ServerPacketType.ApbCommand;
         }
      }

		/// <summary>
		/// Panel Id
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
		/// Gets and sets command type
		/// </summary>
      public ABPCommmandType CommandType
      {
         get;
         // The internal setter lets only this assembly change the type after construction.
         internal set;
      }
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="panelId">Panel Id</param>
		/// <param name="commandType">Command Type</param>
      public APBAbstractCommand(uint panelId, ABPCommmandType commandType)
         : base(panelId)
      {
         this.panelId = panelId;
         this.CommandType = commandType;
      }
		#endregion
   }
}
