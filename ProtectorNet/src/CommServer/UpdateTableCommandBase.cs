using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// This class sends all our table info down to the firmware.
    /// The data to send down is stored in the AssocaitedData property.
    /// </summary>
    public abstract class UpdateTableCommandBase : CommandBase, IUpdateCommand
    {
        /// <summary>
        /// Each table command must supply its own identifier, panel id and reply types. This base
        /// class only carries the packets and the customer.
        /// </summary>
        public abstract override byte CommandIdentifier { get; }

        public abstract override uint PanelId
        {
            get;
            set;
        }

        public abstract override bool IsAcknowledgement
        {
            get;
        }

        public abstract override bool RequiresReponse
        {
            get;
        }

        public abstract override PanelPacketType? SuccessResponse
        {
            get;
        }

        public abstract override PanelPacketType? FailedResponse
        {
            get;
        }

        public abstract override ServerPacketType PacketType
        {
            get;
        }

        #region IUpdateCommand

        public IEnumerable<TablePacket> AssocaitedData
        {
            get;
            set;
        }

        /// <summary>
        /// Count() walks the whole sequence, and it throws if AssocaitedData is null. An empty
        /// sequence gives false.
        /// </summary>
        public bool HasData
        {
            get { return AssocaitedData.Count() > 0; }
        }

        public Customer Customer
        {
            get;
            private set;
        }
        #endregion


        /// <summary>
        /// The data sequence is stored as given, without copying or checking it. A null value is
        /// only caught later, by HasData or ToServerCommand.
        /// </summary>
        public UpdateTableCommandBase(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(associatedPanel)
        {
            AssocaitedData = data;
            this.Customer = customer;
        }

        /// <summary>
        /// This only gets the server-side representation of this command
        /// </summary>
        /// <returns></returns>
        public override ServerCommand ToServerCommand(IPanelSession session)
        {
            // Both reply types are passed on, so the server command can tell a write-OK from a
            // write-failed packet.
            ServerCommand sc = new ServerCommand(PanelId, PacketType, HasIDByte, SuccessResponse, FailedResponse);
            sc.PanelId = this.PanelId;

            // Init up our packet and set up their assocaited commands.
            sc.Packets = this.AssocaitedData;
            // Each packet gets a back-reference to the new server command, so a reply to that
            // packet can be tied to this command. The references are set on the instances this
            // enumeration yields.
            foreach (var packet in sc.Packets)
                packet.AssocaitedCommand = sc;

            return sc;
        }
    }
}
