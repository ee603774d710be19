/*
 * Card format policy byte, where 0 limits the formats and 80 allows all of them.
 */
namespace ProtectorNet
{
    public enum PanelAllowedCardFormats : byte
    {
        CyvonixOnly = 0,

        AllFormats = 80
    }
}
