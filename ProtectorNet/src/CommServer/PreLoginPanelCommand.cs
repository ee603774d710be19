using System.Net;
using ProtectorNet.ByteTools;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Pre login panel message.
    /// </summary>
    public class PreLoginPanelCommand
    {
        #region Const {...}

        private const int MAC_START_POS = 0;
        private const int NAME_LEN = 16;
        private const int NAME_START_POS = 6;
        private const int FIRMWARE_VERSION_POS = 22;
        /// <summary>
        /// Offsets are absolute positions within the message; each field is reached with MoveTo, so
        /// the reads do not depend on each other's order.
        /// </summary>
        private const int PANEL_IP_POS = 26;
        private const int PANEL_ACTUAL_IP_POS = 30;
        private const int PANEL_SUBNET_POS = 34;
        /// <summary>
        /// Not used by the parser; the connection mode is read from COMM_MODE_POS.
        /// </summary>
        private const int PANEL_COMM_MODE_POS = 35;
        private const int COMM_MODE_POS = 38;
        private const int OEM_MODEL_START_POS = 39;
        /// <summary>
        /// The OEM partner at offset 39 sits between the connection mode and the gateway, so the
        /// gateway starts at 42.
        /// </summary>
        private const int GATEWAY_POS = 42;
        private const int DNS_POS = 46;

        /// <summary>
        /// The old layout has a 32-byte name starting at offset 6, wider than the 16-byte name of
        /// the new layout, which is followed by the firmware version.
        /// </summary>
        private const int OLD_NAME_LEN = 32;
        private const int OLD_PRELOGIN_CUTOFF_BYTES = 38;

        #endregion

        #region Properties

        /// <summary>
        /// MAC address - unique panel identifier.
        /// </summary>
        public string MacAddress { get; protected set; }

        /// <summary>
        /// Panel name as it was sent.
        /// </summary>
        public string PanelName { get; protected set; }

        public bool IsNewFormat { get; protected set; }

        /// <summary>
        /// Firmware version.
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; protected set; }

        /// <summary>
        /// Panel configured IP address.
        /// </summary>
        public IPAddress PanelConfiguredIP { get; set; }
        /// <summary>
        /// Panel actual IP address.
        /// </summary>
        public IPAddress PanelActualIP { get; set; }
        /// <summary>
        /// Panel subnet mask.
        /// </summary>
        public IPAddress SubnetMask { get; set; }
        /// <summary>
        /// Panel TCP communication mode.
        /// </summary>
        public TCPConnectionMode ConnectionMode { get; set; }

        /// <summary>
        /// Gateway IP address. Empty if using DHCP.
        /// </summary>
        public IPAddress Gateway { get; set; }
        /// <summary>
        /// DNS IP address. Empty if using DHCP.
        /// </summary>
        public IPAddress DNS { get; set; }

        /// <summary>
        /// OEM Partner.
        /// </summary>
        public OEMPartner OEMPartner { get; protected set; }

        #endregion

        /// <summary>
        /// Disallow user to create instance.
        /// </summary>
        private PreLoginPanelCommand()
        {
        }

        /// <summary>
        /// Fill in fields from panel data message.
        /// </summary>
        /// <param name="data">Panel data, starting with "$PROTECTOR,..".</param>
        public static PreLoginPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return ByteParser.MapTo<PreLoginPanelCommand>(new PreLoginPanelCommand(), data, (context, obj) =>
            {
                // Messages longer than 38 bytes use the new layout; exactly 38 bytes or fewer are
                // treated as the old format.
                if (context.Length > OLD_PRELOGIN_CUTOFF_BYTES)
                {
                    obj.IsNewFormat = true;
                    obj.MacAddress = context.MoveTo(MAC_START_POS).ReadMacAddress();
                    obj.PanelName = context.MoveTo(NAME_START_POS).ReadString(NAME_LEN);
                    obj.FirmwareVersion = context.MoveTo(FIRMWARE_VERSION_POS).ReadFirmwareVersion();
                    obj.PanelConfiguredIP = context.MoveTo(PANEL_IP_POS).ReadIPAddress();
                    obj.PanelActualIP = context.MoveTo(PANEL_ACTUAL_IP_POS).ReadIPAddress();
                    obj.SubnetMask = context.MoveTo(PANEL_SUBNET_POS).ReadIPAddress();
                    obj.ConnectionMode = context.MoveTo(COMM_MODE_POS).ReadEnum<TCPConnectionMode>();
                    obj.OEMPartner = context.MoveTo(OEM_MODEL_START_POS).ReadEnum<OEMPartner>();
                    obj.Gateway = context.MoveTo(GATEWAY_POS).ReadIPAddress();
                    obj.DNS = context.MoveTo(DNS_POS).ReadIPAddress();

					return;
                }

                // The old layout carries only MAC and name; firmware, addresses and connection
                // mode are left unset, which for the IP address properties means null.
                obj.IsNewFormat = false;
                obj.MacAddress = context.MoveTo(MAC_START_POS).ReadMacAddress();
                obj.PanelName = context.MoveTo(NAME_START_POS).ReadString(OLD_NAME_LEN);
                // Set explicitly because the old layout has no OEM field.
                obj.OEMPartner = OEMPartner.Unspecified;
            });
        }
    }
}
