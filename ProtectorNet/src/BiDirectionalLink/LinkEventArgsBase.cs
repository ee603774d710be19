/*
 * Event arguments for requests that come from the web side. Each one carries the tenant and
 * customer from LinkEventArgsBase, and the derived types add per-panel lists keyed by a panel MAC
 * string. Each constructor keeps the dictionary reference it is given, so handlers read the
 * caller's own dictionary. The setters are private, so only the constructors assign the
 * properties.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    /// <summary>
    /// Base of the web-side request args: the tenant and customer the request was made for.
    /// </summary>
    public class LinkEventArgsBase : EventArgs
    {
        /// <summary>
        /// Both values are assigned once, in the constructor; derived types pass them through
        /// base(tenant, customerId).
        /// </summary>
        public ITenantConfig Tenant { get; private set; }
        public int CustomerId { get; private set; }

        public LinkEventArgsBase(ITenantConfig tenant, int customerId)
        {
            this.Tenant = tenant;
            this.CustomerId = customerId;
        }
    }

    public class DoorsSelectionEventArgs : LinkEventArgsBase
    {
        public Dictionary<String, List<int>> DoorIdByPanelMac { get; private set; }

        public DoorsSelectionEventArgs(ITenantConfig tenant, int customerId, Dictionary<string, List<int>> doors)
            : base(tenant, customerId)
        {
            this.DoorIdByPanelMac = doors;
        }
    }

    /// <summary>
    /// Each list holds the 1-based floor relay indexes for the panel keyed by MAC.
    /// </summary>
    public class FloorsSelectionEventArgs : LinkEventArgsBase
    {
        public Dictionary<String, List<int>> FloorRelayIndexByPanelMac { get; private set; }

        public FloorsSelectionEventArgs(ITenantConfig tenant, int customerId, Dictionary<string, List<int>> floors)
            : base(tenant, customerId)
        {
            this.FloorRelayIndexByPanelMac = floors;
        }
    }

    /// <summary>
    /// Asks for a floor override on several panels at once. OverrideTypes and FloorTimeZoneMode
    /// choose how, and Minutes stays null when the caller gives no duration.
    /// </summary>
    public class OverrideFloorsEventArgs : LinkEventArgsBase
    {
        public Dictionary<String, List<int>> FloorsByPanelMac { get; private set; }
        public FloorTimeZoneMode TimeZoneMode { get; private set; }
        public OverrideTypes OverrideType { get; private set; }
        public int? Minutes { get; private set; }

        public OverrideFloorsEventArgs(ITenantConfig tenant, int customerId, OverrideTypes overrideType, FloorTimeZoneMode timeZone, Dictionary<string, List<int>> floors, int? minutes = null)
            : base(tenant, customerId)
        {
            this.FloorsByPanelMac = floors;
            this.TimeZoneMode = timeZone;
            this.OverrideType = overrideType;
            this.Minutes = minutes;
        }
    }

    /// <summary>
    /// Has the same shape as the floor override but for inputs, with InputOverrideType and no
    /// duration.
    /// </summary>
    public class OverrideInputsEventArgs : LinkEventArgsBase
    {
        public Dictionary<String, List<int>> InputsByPanelMac { get; private set; }
        public InputOverrideType OverrideType { get; private set; }

        public OverrideInputsEventArgs(ITenantConfig tenant, int customerId, InputOverrideType overrideType, Dictionary<string, List<int>> inputs)
            : base(tenant, customerId)
        {
            this.InputsByPanelMac = inputs;
            this.OverrideType = overrideType;
        }
    }
}
