/*
 * Carries operator requests from the web side to the comm-server side inside one process by way of
 * .NET events. Each LocalWebServerLink method builds an event-args object, usually tagging it with
 * the admin session as tenant and the session's customer id. It then hands that object to the
 * matching internal Raise method of LocalCommServerLink, which fires the event with the same
 * purpose. Handlers run synchronously on the caller's thread before the web method returns, and
 * nothing is returned to the caller. Handlers must be subscribed before requests arrive, because a
 * request raised with no subscriber is dropped without error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.ByteTable;
using ProtectorNet.CommServer;

namespace ProtectorNet.BiDirectionalLink
{
    /// <summary>
    /// Asks for a set of doors, grouped by panel, to be put at one crisis security level; the
    /// single CrisisLevel applies to every door in the dictionary.
    /// </summary>
    public class DoorsCrisisLevelEventArgs : LinkEventArgsBase
    {
        /// <summary>
        /// Keyed by panel MAC string, with each list holding the door indexes on that panel. The
        /// dictionary passed in is stored by reference, so later changes by the caller are seen by
        /// handlers.
        /// </summary>
        public Dictionary<String, List<int>> DoorsByPanel { get; private set; }
        public Db.SecurityLevel CrisisLevel {get; private set;}

        public DoorsCrisisLevelEventArgs(ITenantConfig tenant, int customerId, Db.SecurityLevel crisisLevel, Dictionary<string, List<int>> doors)
            : base(tenant, customerId)
        {
            this.DoorsByPanel = doors;
            this.CrisisLevel = crisisLevel;
        }
    }

    /// <summary>
    /// Targets one door on one panel. The web link fills DoorIndex from the doorId argument of the
    /// Aperio firmware-version and reset requests.
    /// </summary>
    public class DoorSelectionEventArgs : TargetPanelByEventArgs
    {
        public Int32 DoorIndex { get; private set; }

        public DoorSelectionEventArgs(ITenantConfig tenant, int customerId, string macAddress, int doorIndex)
            : base(tenant, customerId, macAddress)
        {
            this.DoorIndex = doorIndex;
        }
    }

    /// <summary>
    /// Receiving end of the link, where comm-server code subscribes. Only LocalWebServerLink, or
    /// other code in this assembly, can fire these events, because the Raise methods are internal.
    /// </summary>
    public class LocalCommServerLink : ICommServerLink
    {
        public event EventHandler<TargetCustomerOrPartitionEventArgs> ConnectedPanelStatus;
        public event EventHandler<TargetPanelByEventArgs> GetPanelTime;
        public event EventHandler<UpdatePanelEventArgs> UpdatePanel;
        public event EventHandler<TargetPanelByEventArgs> DisconnectPanel;
        public event EventHandler<TargetPanelByEventArgs> PanelFirmwareUpdateMode;
        public event EventHandler<DoorsCrisisLevelEventArgs> DoorCrisisMode;
        public event EventHandler<OverrideDoorsEventArgs> OverrideDoors;
        public event EventHandler<OverrideFloorsEventArgs> OverrideFloors;
        public event EventHandler<OverrideRelaysEventArgs> OverrideRelays;
        public event EventHandler<OverrideInputsEventArgs> OverrideInputs;
        public event EventHandler<DoorsSelectionEventArgs> ResumeDoors;
        public event EventHandler<FloorsSelectionEventArgs> ResumeFloors;
        public event EventHandler<DoorsSelectionEventArgs> PulseDoors;
        public event EventHandler<DoorSelectionEventArgs> GetAperioFirmwareVersion;
        public event EventHandler<DoorSelectionEventArgs> ResetAperioDevice;
        public event EventHandler<TargetPanelByEventArgs> ResetAllABP;
        
        /// <summary>
        /// Every Raise method follows this pattern: if no handler is attached, the request is
        /// silently ignored; otherwise all subscribers run in subscription order on the calling
        /// thread, and any exception a handler throws propagates back to the web-side caller.
        /// </summary>
        internal void RaiseResetAllABP(TargetPanelByEventArgs args)
        {
            if (this.ResetAllABP != null)
            {
                this.ResetAllABP(this, args);
            }
        }

        internal void RaiseConnectedPanelStatus(TargetCustomerOrPartitionEventArgs args)
        {
            if (this.ConnectedPanelStatus != null)
            {
                this.ConnectedPanelStatus(this, args);
            }
        }

        internal void RaiseGetPanelTime(TargetPanelByEventArgs args)
        {
            if (this.GetPanelTime != null)
            {
                this.GetPanelTime(this, args);
            }
        }

        internal void RaiseUpdatePanel(UpdatePanelEventArgs args)
        {
            if (this.UpdatePanel != null)
            {
                this.UpdatePanel(this, args);
            }
        }

        internal void RaiseDisconnectPanel(TargetPanelByEventArgs args)
        {
            if (this.DisconnectPanel != null)
            {
                this.DisconnectPanel(this, args);
            }
        }

        internal void RaisePanelFirmwareUpdateMode(TargetPanelByEventArgs args)
        {
            if (this.PanelFirmwareUpdateMode != null)
            {
                this.PanelFirmwareUpdateMode(this, args);
            }
        }

        internal void RaiseDoorCrisisMode(DoorsCrisisLevelEventArgs args)
        {
            if (this.DoorCrisisMode != null)
            {
                this.DoorCrisisMode(this, args);
            }
        }

        internal void RaiseOverrideDoors(OverrideDoorsEventArgs args)
        {
            if (this.OverrideDoors != null)
            {
                this.OverrideDoors(this, args);
            }
        }

        internal void RaiseOverrideFloors(OverrideFloorsEventArgs args)
        {
            if (this.OverrideFloors != null)
            {
                this.OverrideFloors(this, args);
            }
        }

        internal void RaiseOverrideInputs(OverrideInputsEventArgs args)
        {
            if (this.OverrideInputs != null)
            {
                this.OverrideInputs(this, args);
            }
        }

        internal void RaiseOverrideRelays(OverrideRelaysEventArgs args)
        {
            if (this.OverrideRelays != null)
            {
                this.OverrideRelays(this, args);
            }
        }

        internal void RaiseResumeDoors(DoorsSelectionEventArgs args)
        {
            if (this.ResumeDoors != null)
            {
                this.ResumeDoors(this, args);
            }
        }

        internal void RaiseResumeFloors(FloorsSelectionEventArgs args)
        {
            if (this.ResumeFloors != null)
            {
                this.ResumeFloors(this, args);
            }
        }

        internal void RaisePulseDoors(DoorsSelectionEventArgs args)
        {
            if (this.PulseDoors != null)
            {
                this.PulseDoors(this, args);
            }
        }

        internal void RaiseGetAperioFirmwareVersion(DoorSelectionEventArgs args)
        {
            if (this.GetAperioFirmwareVersion != null)
            {
                this.GetAperioFirmwareVersion(this, args);
            }
        }

        internal void RaiseResetAperioDevice(DoorSelectionEventArgs args)
        {
            if (this.ResetAperioDevice != null)
            {
                this.ResetAperioDevice(this, args);
            }
        }

    }

    /// <summary>
    /// Web-facing side of the link. Each method turns its arguments into event args and forwards
    /// them at once; it does no validation of MAC addresses, indexes or dictionary contents.
    /// </summary>
    public class LocalWebServerLink : IWebServerLink
    {
        private IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>(true);
        /// <summary>
        /// Both fields are resolved when the instance is constructed. The registered
        /// ICommServerLink has to be a LocalCommServerLink, because the as cast yields null for any
        /// other implementation.
        /// </summary>
        private LocalCommServerLink commServerLink = IOC.R<ICommServerLink>(true) as LocalCommServerLink;

        public void RequestConnectedPanelStatus(IAdminSession session)
        {
            var perm = Db.Permissions.View_Status.ToString();
            // A system admin gets null partition ids, meaning no partition filter. Anyone else
            // gets only the ids of partitions whose permission list contains the View_Status name.
            // For example, with partition 3 granting View_Status and partition 7 not, PartitionIds
            // is [3]. If no partition qualifies, the result is an empty array rather than null.
            commServerLink.RaiseConnectedPanelStatus(new TargetCustomerOrPartitionEventArgs(session, session.CustomerId,
                session.IsSysAdmin ? null : session.Partitions.Where(a => a.Permissions.Contains(perm)).Select(a => a.Id).ToArray()));
        }

        public void GetPanelTime(IAdminSession session, string macAddress)
        {
            commServerLink.RaiseGetPanelTime(new TargetPanelByEventArgs(session, session.CustomerId, macAddress));
        }

        public void ResetAllAPB(IAdminSession session, string macAddress)
        {
            commServerLink.RaiseResetAllABP(new TargetPanelByEventArgs(session, session.CustomerId, macAddress));
        }        

        /// <summary>
        /// Unlike the other methods, this one takes the tenant and customer id explicitly instead
        /// of reading them from an admin session, so it can be called without one.
        /// </summary>
        public void UpdatePanel(ITenantConfig session, int customerId, string macAddress, PanelTableVersionInfo verInfo)
        {
            commServerLink.RaiseUpdatePanel(new UpdatePanelEventArgs(session, customerId, macAddress, verInfo));
        }

        public void DisconnectPanel(IAdminSession session, string macAddress)
        {
            commServerLink.RaiseDisconnectPanel(new TargetPanelByEventArgs(session, session.CustomerId, macAddress));
        }

        public void PlacePanelIntoFirmwareUpdateMode(IAdminSession session, string macAddress)
        {
            commServerLink.RaisePanelFirmwareUpdateMode(new TargetPanelByEventArgs(session, session.CustomerId, macAddress));
        }

        public void SetCrisisModeOnDoors(IAdminSession session, Dictionary<String, List<int>> doorsByPanelMac, Db.SecurityLevel crisisLevel)
        {
            // The argument order differs from the constructor's: crisisLevel comes before the
            // dictionary in the event args.
            commServerLink.RaiseDoorCrisisMode(new DoorsCrisisLevelEventArgs(session, session.CustomerId, crisisLevel, doorsByPanelMac));
        }

        public void OverrideDoors(IAdminSession session, Dictionary<String, List<int>> doorsByPanelMac, DoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes)
        {
            // Arguments are reordered to match the constructor (override type, mode, doors,
            // minutes). The minutes value is passed through unchanged, including null.
            commServerLink.RaiseOverrideDoors(new OverrideDoorsEventArgs(session, session.CustomerId, overrideType, mode, doorsByPanelMac, minutes));
        }

        public void OverrideRelays(IAdminSession session, Dictionary<String, List<int>> relaysByPanelMac, RelayOverrideType overrideType)
        {
            commServerLink.RaiseOverrideRelays(new OverrideRelaysEventArgs(session, session.CustomerId, overrideType, relaysByPanelMac));
        }

        public void OverrideInputs(IAdminSession session, Dictionary<String, List<int>> inputsByPanelMac, InputOverrideType overrideType)
        {
            commServerLink.RaiseOverrideInputs(new OverrideInputsEventArgs(session, session.CustomerId, overrideType, inputsByPanelMac));
        }

        public void ResumeOverriddenDoors(IAdminSession session, Dictionary<String, List<int>> doorsByPanelMac)
        {
            commServerLink.RaiseResumeDoors(new DoorsSelectionEventArgs(session, session.CustomerId, doorsByPanelMac));
        }

        public void PulseDoors(IAdminSession session, Dictionary<String, List<int>> doorsByPanelMac)
        {
            commServerLink.RaisePulseDoors(new DoorsSelectionEventArgs(session, session.CustomerId, doorsByPanelMac));
        }

        public void GetAperioFirmwareVersion(IAdminSession session, string macAddress, int doorId)
        {
            // The doorId parameter becomes DoorSelectionEventArgs.DoorIndex.
            commServerLink.RaiseGetAperioFirmwareVersion(new DoorSelectionEventArgs(session, session.CustomerId, macAddress, doorId));
        }

        public void ResetAperioDevice(IAdminSession session, string macAddress, int doorId)
        {
            commServerLink.RaiseResetAperioDevice(new DoorSelectionEventArgs(session, session.CustomerId, macAddress, doorId));
        }

        public void OverrideFloors(IAdminSession session, Dictionary<string, List<int>> floorsByPanelMac, FloorTimeZoneMode mode, OverrideTypes overrideType, int? minutes)
        {
            // This mirrors OverrideDoors, but uses FloorTimeZoneMode and a floors-by-panel
            // dictionary.
            commServerLink.RaiseOverrideFloors(new OverrideFloorsEventArgs(session, session.CustomerId, overrideType, mode, floorsByPanelMac, minutes));
        }

        public void ResumeOverriddenFloors(IAdminSession session, Dictionary<string, List<int>> floorRelayIndexByPanelMac)
        {
            // The dictionary values are described by the parameter name as floor relay indexes;
            // they are passed on as FloorsSelectionEventArgs data unchanged.
            commServerLink.RaiseResumeFloors(new FloorsSelectionEventArgs(session, session.CustomerId, floorRelayIndexByPanelMac));
        }
    }
    /// <summary>
    /// Immutable after construction, since every property has a private setter. It carries the
    /// override kind, the door time-zone mode and an optional duration for doors grouped by panel
    /// MAC.
    /// </summary>
    public class OverrideDoorsEventArgs : LinkEventArgsBase
    {
        public Dictionary<String, List<int>> DoorsByPanelMac { get; private set; }
        public DoorTimeZoneMode TimeZoneMode { get; private set; }
        public OverrideTypes OverrideType { get; private set; }
        /// <summary>
        /// Optional, and null when not supplied; the constructor defaults it to null.
        /// </summary>
        public int? Minutes { get; private set; }

        public OverrideDoorsEventArgs(ITenantConfig tenant, int customerId, OverrideTypes overrideType, DoorTimeZoneMode timeZone, Dictionary<string, List<int>> doors, int? minutes = null)
            : base(tenant, customerId)
        {
            this.DoorsByPanelMac = doors;
            this.TimeZoneMode = timeZone;
            this.OverrideType = overrideType;
            this.Minutes = minutes;
        }
    }

    /// <summary>
    /// Relay counterpart of the door override. It has no time-zone mode or duration, only a
    /// RelayOverrideType applied to every listed relay.
    /// </summary>
    public class OverrideRelaysEventArgs : LinkEventArgsBase
    {
        public Dictionary<String, List<int>> RelaysByPanelMac { get; private set; }
        public RelayOverrideType OverrideType { get; private set; }

        public OverrideRelaysEventArgs(ITenantConfig tenant, int customerId, RelayOverrideType overrideType, Dictionary<string, List<int>> relays)
            : base(tenant, customerId)
        {
            this.RelaysByPanelMac = relays;
            this.OverrideType = overrideType;
        }
    }

    public class TargetCustomerOrPartitionEventArgs : LinkEventArgsBase
    {
        public IEnumerable<int> PartitionIds { get; private set; }

        /// <summary>
        /// Because of params, callers may list ids inline, pass an array, pass none (an empty
        /// array), or pass an explicit null array, which is how the system-admin case is expressed.
        /// </summary>
        public TargetCustomerOrPartitionEventArgs(ITenantConfig tenant, int customerId, params int[] partitionIds)
            : base(tenant, customerId)
        {
            this.PartitionIds = partitionIds;
        }
    }

    /// <summary>
    /// Base for requests aimed at a single panel, identified by its MAC address string as given by
    /// the caller.
    /// </summary>
    public class TargetPanelByEventArgs : LinkEventArgsBase
    {
        public string MacAddress { get; private set; }

        public TargetPanelByEventArgs(ITenantConfig tenant, int customerId, string macAddress)
            : base(tenant, customerId)
        {
            this.MacAddress = macAddress;
        }
    }

    public class UpdatePanelEventArgs : TargetPanelByEventArgs
    {
        /// <summary>
        /// The table version information for the panel update, stored as passed in.
        /// </summary>
        public PanelTableVersionInfo Version { get; private set; }

        public UpdatePanelEventArgs(ITenantConfig tenant, int customerId, string macAddress, PanelTableVersionInfo version)
            : base(tenant, customerId, macAddress)
        {
            this.Version = version;
        }
    }
}
