/*
 * Horizontal cell alignment; Left is zero and so the default.
 */
using ProtectorNet.Common.Data;
using ProtectorNet.Db;

namespace ProtectorNet.Helpers
{
    public enum TableCellAlignment
    {
        Left,
        Right,
        Center
    }
}
