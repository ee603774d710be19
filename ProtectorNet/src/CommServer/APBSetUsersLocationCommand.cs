/*
 * Builds anti-passback user-location packets for a panel: one packet per UserLocation, each
 * carrying a 12-byte payload with the UserNewLocation sub-command byte, site code, card number,
 * area and a month/day/hour/minute timestamp. Timestamps are converted from UTC into the session's
 * time zone when the session has one.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
   public class APBSetUsersLocationCommand : APBAbstractCommand
   {
      /// <summary>
      /// Fields are truncated when packed: only the low 16 bits of SiteCode and the low 8 bits of
      /// AreaNumber reach the panel, while CardNumber is sent in full.
      /// </summary>
      public class UserLocation
      {
         public uint SiteCode;
         public uint CardNumber;
         public DateTime UpdatedOn { get; set; }
         public uint AreaNumber;

         public UserLocation(uint siteCode, uint cardNumber, uint areaNumber, DateTime updatedOn) : base()
         {
            this.SiteCode = siteCode;
            this.CardNumber = cardNumber;
            this.AreaNumber = areaNumber;
            this.UpdatedOn = updatedOn;
         }
      }

      public override bool HasIDByte
      {
         get
         {
            return true;
         }
      }

      public UserLocation[] Users
      {
         get;
         set;
      }

      /// <summary>
      /// Calling with no users gives an empty array, so GetPayloadData then returns an empty list.
      /// </summary>
      public APBSetUsersLocationCommand(uint panelId, params UserLocation[] users)
         : base(panelId, APBAbstractCommand.ABPCommmandType.UserNewLocation)
      {
         this.Users = users;
      }

      public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
      {
         List<TablePacket> commandPackets = new List<TablePacket>();

         for (int userI = 0; userI < this.Users.Length; userI++)
         {
            DateTime convertedDateTime = this.Users[userI].UpdatedOn;
            // UpdatedOn is treated as UTC here, and ConvertTimeFromUtc throws ArgumentException
            // for a value whose Kind is Local; without a session time zone the value is sent as it
            // is.
            if (session.TimeZoneInfo != null)
            {
               convertedDateTime = TimeZoneInfo.ConvertTimeFromUtc(convertedDateTime, session.TimeZoneInfo);
            }

            // Multi-byte values go low byte first. Example: SiteCode 0x1234 gives 0x34, 0x12;
            // CardNumber 100000 (0x000186A0) gives A0 86 01 00. No year or seconds are sent.
            byte[] commandBuffer = new byte[]
                {
								/*[0]*/ (byte)ABPCommmandType.UserNewLocation, 
								/*[1]*/ (byte)this.Users[userI].SiteCode,
								/*[2]*/ (byte)(this.Users[userI].SiteCode >> 8),
								/*[3]*/ (byte)this.Users[userI].CardNumber,
								/*[4]*/ (byte)(this.Users[userI].CardNumber >> 8),
								/*[5]*/ (byte)(this.Users[userI].CardNumber >> 16),
								/*[6]*/ (byte)(this.Users[userI].CardNumber >> 24),
								/*[7]*/ (byte)this.Users[userI].AreaNumber,
								/*[8]*/ (byte)convertedDateTime.Month,
								/*[9]*/ (byte)convertedDateTime.Day,
								/*[10]*/(byte)convertedDateTime.Hour,
								/*[11]*/ (byte)convertedDateTime.Minute
                };

            // Every user gets its own packet, each with the same ack and nack types taken from the
            // base class.
            TablePacket panelRequest = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
            panelRequest.InitPayloadBuffer(0, (ushort)commandBuffer.Length);
            panelRequest.SetPayload(commandBuffer);
            commandPackets.Add(panelRequest);
         }
         return commandPackets;
      }
   }
}
