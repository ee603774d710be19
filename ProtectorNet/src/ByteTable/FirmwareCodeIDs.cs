using ProtectorNet.CommServer;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Firmware names of the server packet codes used by the panel configuration table.
    /// </summary>
    internal enum ESERVERPCI_CodeIDs : byte
    {
        ESERVERPCI_FLASH_DATA = (byte)ServerPacketType.UpdateFlashPanelCfgTable
    }

    /// <summary>
    /// Firmware names of the panel's answers to a panel configuration table packet.
    /// </summary>
    internal enum EPHASCII_CodeIDs : byte
    {
        ePHIDLE_LL = (byte)PanelPacketType.UpdateFlashPanelCfgTable_Ack,
        ePH_WR_FL_ACK_LL = (byte)PanelPacketType.UpdateFlashPanelCfgTable_Nack
    }
}
