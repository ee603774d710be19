using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
	/// <summary>
	/// Command -> Reset all user's locations
	/// </summary>
	public class APBResetAllUsersLocationCommand : APBAbstractCommand
   {
      #region Properties
		/// <summary>
		/// Each command will have ID byte.
		/// </summary>
      public override bool HasIDByte
      {
         get
         {
            return true;
         }
      }
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="panelId">Panel Id</param>
      public APBResetAllUsersLocationCommand(uint panelId)
         : base(panelId, APBAbstractCommand.ABPCommmandType.Reset)
      {
      }

		/// <summary>
		/// Construct User locations
		/// </summary>
		/// <param name="session">Panel Session</param>
		/// <returns>Output in a form of array of table packets</returns>
      public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
      {
         // The reset payload is a single byte holding the command type, which is Reset (0).
         byte[] commandBuffer = new byte[1];
         commandBuffer[0] = (byte)this.CommandType;

         // Reset goes out as one packet, judged by the APB queue success and failure responses.
         TablePacket panelRequest = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
         panelRequest.InitPayloadBuffer(0, (ushort)commandBuffer.Length);
         panelRequest.SetPayload(commandBuffer);

         return new List<TablePacket>() { panelRequest };
      }
   }
}
