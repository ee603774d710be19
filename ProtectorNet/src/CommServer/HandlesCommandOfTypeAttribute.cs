/*
 * Tags a method with the single panel packet type it handles; AllowMultiple is false, so a method
 * carries at most one tag and therefore handles one type.
 */
using System;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// This Class is an Attribute used to flag methods and tell the PanelCommand handler which method should handle which command types
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class HandlesCommandOfTypeAttribute : Attribute
    {
        public PanelPacketType PanelPacketType { get; set; }

        /// <summary>
        /// Leaves PanelPacketType at the enum's default value unless the usage sets it through the
        /// named property.
        /// </summary>
        public HandlesCommandOfTypeAttribute()
        {

        }

        public HandlesCommandOfTypeAttribute(PanelPacketType packetType)
        {
            PanelPacketType = packetType;
        }
    }
}
