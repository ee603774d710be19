/*
 * Asks a panel for its table versions. Through PopulateFieldsFromData, it also turns the panel's
 * reply bytes into a command object holding the reported VersionNumber. The request expects a
 * reply of packet type 0x2A and has no failure reply.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace ProtectorNet.CommServer
{
    public class WhatsYourTableVersionsCommand : CommandBase, ICommand
    {
        #region Member Variables

        private UInt32 panelId;

        #endregion

        #region Properties

        public override bool HasIDByte
        {
            get { return true; }
        }

        public UInt32 VersionNumber { get; set; }

        public override byte CommandIdentifier
        {
            get
            {
                return (byte)PacketType;
            }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0x2A; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.WhatsYourTableVersions; }
        }

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        #endregion

        #region Ctor

        public WhatsYourTableVersionsCommand(UInt32 panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        /// <summary>
        /// PopulateFieldsFromData uses this constructor. It passes null to the base and leaves
        /// panelId at 0, so a parsed object reports PanelId 0 unless PanelId is set.
        /// </summary>
        public WhatsYourTableVersionsCommand() : base(null)
        {
        }

        #endregion

        #region Methods

        public static WhatsYourTableVersionsCommand PopulateFieldsFromData(IPanelSession session, byte[] data)
        {
            WhatsYourTableVersionsCommand retVal = new WhatsYourTableVersionsCommand();

            // New-format replies carry one leading byte before the version, so the four version
            // bytes start at offset 1 instead of 0. The data must hold at least 5 or 4 bytes
            // respectively, or BitConverter throws. Bytes are read in the machine's byte order, so
            // on little-endian hardware the bytes 0x01, 0x00, 0x00, 0x00 at the read offset give
            // 1.
            if( session.IsNewFormat )
                retVal.VersionNumber = BitConverter.ToUInt32(data, 1);
            else
                retVal.VersionNumber = BitConverter.ToUInt32(data, 0);

            return retVal;
        }

        #endregion
    }
}
