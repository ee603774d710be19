/*
 * Classifies panel packet type values by reading the marker attributes placed on their enum
 * fields, and holds a plain partition record. Each Is* helper and RequiresResponse look up the
 * enum field whose name matches the value, then test which attribute it carries. The four category
 * attributes derive from one abstract base so that a single lookup can fetch whichever category is
 * present.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Security.Cryptography;
using ProtectorNet;

using log4net;
using Microsoft.Win32;
using System.Windows.Forms;
using Timer = System.Timers.Timer;
using System.Collections.Concurrent;

namespace ProtectorNet
{
    public class PartitionInfo
    {
        public List<string> Permissions { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }










    /// <summary>
    /// The derived marker attributes take this usage; GetAttribute expects a field to carry at most
    /// one of them, and a field with none has no category.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public abstract class PanelPacketTypeDescriptorAttribute : Attribute
    {
        protected PanelPacketTypeDescriptorAttribute() { }
    }
    public class PanelCommandAttribute : PanelPacketTypeDescriptorAttribute { }
    public class PanelResponseAttribute : PanelPacketTypeDescriptorAttribute { }
    public class PanelEventAttribute : PanelPacketTypeDescriptorAttribute { }
    public class PanelStatusAttribute : PanelPacketTypeDescriptorAttribute { }

    public class RequiresResponseOfTypeAttribute : Attribute
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; RequiresResponse checks only that
        /// the attribute is present, not this list.
        /// </summary>
        public CommServer.ServerPacketType[] ResponseTypes { get; set; }

        public RequiresResponseOfTypeAttribute()
        {

        }

        public RequiresResponseOfTypeAttribute(params CommServer.ServerPacketType[] responseTypes)
        {
            this.ResponseTypes = responseTypes;
        }
    }



    public static class PanelPacketTypeHelpers
    {
        public static bool RequiresResponse(this PanelPacketType packetType)
        {
            // A value with no matching named member formats as a number, so GetField returns null
            // and the value is treated as needing no response.
            var fi = typeof(PanelPacketType).GetField(packetType.ToString());
            if (fi == null)
            {
                return false;
            }
            return ((RequiresResponseOfTypeAttribute[])fi.GetCustomAttributes(typeof(RequiresResponseOfTypeAttribute), false)).Length > 0;
        }

        public static bool IsCommand(this PanelPacketType packetType)
        {
            return GetAttribute(packetType) is PanelCommandAttribute;
        }

        public static bool IsResponse(this PanelPacketType packetType)
        {
            return GetAttribute(packetType) is PanelResponseAttribute;
        }

        public static bool IsStatus(this PanelPacketType packetType)
        {
            return GetAttribute(packetType) is PanelStatusAttribute;
        }

        public static bool IsEvent(this PanelPacketType packetType)
        {
            return GetAttribute(packetType) is PanelEventAttribute;
        }

        private static PanelPacketTypeDescriptorAttribute GetAttribute(PanelPacketType packetType)
        {
            var fi = typeof(PanelPacketType).GetField(packetType.ToString());

            if (fi == null)
            {
                return null;
            }

            // Only the first category attribute that reflection returns is used; a null result
            // here makes every Is* check return false.
            return ((PanelPacketTypeDescriptorAttribute[])fi.GetCustomAttributes(typeof(PanelPacketTypeDescriptorAttribute), false))
                    .FirstOrDefault();
    }
    }
}
