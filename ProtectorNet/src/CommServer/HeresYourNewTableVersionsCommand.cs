using System;
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Tell the panel to change what it thinks the version of the field is (tell it what the version number is)
    /// Does not send a table version down to the panel
    /// </summary>
    public abstract class HeresYourNewTableVersionsCommand : CommandBase
    {
        /// <summary>
        /// Backing field for PanelId. The base constructor sets it from the session, if there is
        /// one.
        /// </summary>
        private uint panelId;
        public abstract override IEnumerable<TablePacket> GetPayloadData(IPanelSession session);

        protected abstract int CaulcateNumberOfVersionFields();

        public override bool HasIDByte
        {
            get { return true; }
        }

        public uint Version
        {
            get;
            set;
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        /// <summary>
        /// Completion is matched against this panel packet type. No failure reply is expected.
        /// </summary>
        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0x3E; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.HeresYourNewTableVersions; }
        }


        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// The customer argument is not stored. A null session leaves PanelId at 0.
        /// </summary>
        public HeresYourNewTableVersionsCommand(Customer customer, IPanelSession associatedPanel, uint version)
            : base(associatedPanel)
        {
            Version = version;
        }
    }
}
