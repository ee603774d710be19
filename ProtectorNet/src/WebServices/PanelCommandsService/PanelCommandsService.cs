/*
 * Turns authenticated web requests into commands for physical access-control panels, such as
 * disconnecting panels, regenerating their configuration tables, pulsing or overriding doors,
 * overriding inputs, relays and floors, setting crisis levels, and starting real-time status
 * feeds. Most endpoints follow one pattern. They narrow the sites the session may reach for the
 * required permission, drop soft-deleted sites and hardware, and resolve the requested targets. A
 * target that cannot be found returns a validation error. Otherwise they pass panel MAC addresses
 * and per-panel indexes to the shared webLink, add admin activity log rows, and call SaveChanges
 * last, so a failure in an earlier step persists no log rows. Status and online lookups go through
 * the status and panel-state managers from the IOC container, and those managers return tasks that
 * are waited on synchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Web;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Net.Sockets;

using DataAnnotationsExtensions;

using ServiceStack.ServiceInterface;
using ServiceStack.ServiceHost;

using ProtectorNet.Db;
using ProtectorNet.ByteTable;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommServer;
using ProtectorNet.StatusManager;
using ProtectorNet.Data;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using ProtectorNet.RealTime;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// Set of remote procedure calls for issuing commands directly to a panel device
    /// </summary>
    /// <purpose>
    /// <status>
    /// Provides the ability to issue commands directly to a panel
    /// </status>
    /// <general>
    /// This service class provides a method by which to send requests to issued directly to a
    /// panel. These are used to do things like get the current time from the panel, pulse doors
    /// and disconnect panels.
    /// </general>
    /// <usage>
    /// It is assumed that users will mostly be using these services as opposed to the ALERTS
    /// product
    /// </usage>
    /// <architecture>
    /// This code when a user issues a request has four aspects:
    /// 
    /// 1. Check the provided panel MAC address and make sure it is valid
    /// 2. Check the user has permission for the request
    /// 3. Lookup necessary data in the database to fill in appropriately
    /// 4. Pass off the requested command to the BiDirectionalLink assembly to issue the command
    ///
    /// By handling the majority of these aspects before passing to the BiDirectionalLink assembly 
    /// this ensures the majority of the work done in the interval between the client sending the
    /// request and receiving the result is CPU work and not database latency work. If the 
    /// BiDirectionalLink assembly handled this work it could potentially do the same because
    /// the entirety of this code is synchronous.
    /// </architecture>
    /// </purpose>
    /// <references>
    /// <ref path="ProtectorNet.BiDirectionalLink" type="file">
    /// This assembly is responsible for doing all the low lever communication to the panels
    /// </ref>
    /// </references>
    [Authenticate]
    [ServiceDescription("Panel Commands Service", "Provides the ability to issue commands directly to a panel")]
    public class PanelCommandsService : HCServiceBase
    {
        /// <summary>
        /// Backing field for RealtimeContext; it stays null until the property is first read.
        /// </summary>
        private IHubContext realtimeContext;
        /// <summary>
        /// SignalR hub context for NotificationHub. The first read resolves it from GlobalHost and
        /// caches it in realtimeContext, and later reads reuse the cached instance.
        /// </summary>
        public IHubContext RealtimeContext
        {
            get
            {
                if (realtimeContext == null)
                {
                    realtimeContext = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
                }

                return realtimeContext;
            }
        }

        #region Disconnect Panels
        /// <summary>
        /// Disconnects every accessible panel on one site, or on all accessible sites when SiteId
        /// is null. Each panel is disconnected through webLink and gets a Disconnect activity row,
        /// and one SaveChanges call commits all the rows.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        [ServiceMethodDescription("Disconnect a panel")]
        [ServiceReturnType(typeof(DisconnectPanelResponse))]
        public object Post(DisconnectPanels request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // The site filter sits inside the query: a null SiteId makes the condition true
                // for every row, so the list holds all non-deleted panels on non-deleted sites the
                // session can manage.
                var panels = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                    .Where(a => request.SiteId == null || a.SiteId == request.SiteId).ToList();

                // An empty result, caused by a bad SiteId, missing permission or only deleted
                // panels, is reported as a validation error before any panel is contacted.
                if (panels.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Panels Found"));
                }
                
                // Each panel's disconnect and log entry are handled in turn. If webLink throws
                // partway through, the panels already disconnected stay disconnected, but none of
                // the log rows are saved because SaveChanges has not run yet.
                foreach (var entry in panels)
                {
                    webLink.DisconnectPanel(session, entry.PanelMacAddress);
                    AdminLogFactory.PanelActivity(db, ActivityType.Disconnect, session, entry);
                }

                // Commits all Disconnect log rows in one call after every panel has been
                // contacted.
                db.SaveChanges();

                // The response carries only the first panel's MAC address. For example, with three
                // panels disconnected, the client sees just the first one in list order.
                return new DisconnectPanelResponse(panels.Select(a => a.PanelMacAddress).FirstOrDefault());
            }
        }

        /// <summary>
        /// Regenerates configuration tables for a set of panels. SiteId takes precedence, then a
        /// non-empty PartitionIds list, and otherwise every accessible panel is used. Unlike
        /// DisconnectPanels, an empty selection is not an error and returns a response with no MAC
        /// addresses.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
        [ServiceMethodDescription("Update multiple panels with new configuration data")]
        [ServiceReturnType(typeof(UpdatePanelsResponse))]
        public object Post(UpdatePanels request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Base query of non-deleted panels on non-deleted sites that the session may
                // update; nothing runs until one of the branches below calls ToList.
                var partitionedPanels = db.Sites.FilterByPartitionAccess(session, Permissions.Update_Panel).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();

                List<HardwarePanel> panels;

                // When SiteId is set, PartitionIds is ignored even if it has entries.
                if (request.SiteId.HasValue)
                {
                    panels = partitionedPanels.Where(a => a.SiteId == request.SiteId).ToList();
                }
                else if (request.PartitionIds != null && request.PartitionIds.Count > 0)
                {
                    panels = partitionedPanels.Where(a => request.PartitionIds.Contains(a.PartitionId)).ToList();
                }
                else
                {
                    panels = partitionedPanels.ToList();
                }

                // The response is built from the selected MAC addresses before any table
                // generation, so it lists the panels that were requested, not a result reported
                // back by the scheduler.
                var returnResult = new UpdatePanelsResponse(panels.Select(a => a.PanelMacAddress));

                // Skips the scheduler and logging when nothing matched, but SaveChanges below
                // still runs and the empty response is still returned.
                if (panels.Count > 0)
                {
                    // One version number is computed from the current UTC time and shared by all
                    // panels in this call, so tables generated together carry the same version.
                    IOC.R<IByteTableScheduler>().GenerateTables(session, TableUpdateHelper.CalculateVersionNumber(DateTime.UtcNow), panels.ToArray());

                    foreach (var entry in panels)
                    {
                        AdminLogFactory.PanelActivity(db, ActivityType.Update, session, entry);
                    }
                }

                // Persists the Update activity rows; with no panels this saves nothing.
                db.SaveChanges();

                return returnResult;
            }
        }

        /// <summary>
        /// Resolves one panel by MAC address, compared case-insensitively, and asks webLink to put
        /// it into firmware update mode. No activity row is written and SaveChanges is not called,
        /// so the database is only read.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        [ServiceMethodDescription("Place a panel into firmware update mode")]
        [ServiceReturnType(typeof(FirmwareUpdateModeResponse))]
        public object Post(FirmwareUpdateMode request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Both sides are lower-cased so that, for example, "AA:BB" in the request matches
                // a stored "aa:bb". FirstOrDefault returns null when no accessible, non-deleted
                // panel has that address.
                var panel = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                    .Where(a => a.PanelMacAddress.ToLower() == request.MacAddress.ToLower()).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                // The stored MAC address is passed on rather than the request's spelling, so the
                // link always receives the casing held in the database.
                webLink.PlacePanelIntoFirmwareUpdateMode(session, panel.PanelMacAddress);

                return new FirmwareUpdateModeResponse(panel.PanelMacAddress);
            }
        }

        /// <summary>
        /// Single-panel counterpart of the DisconnectPanels handler: it looks up the panel by
        /// case-insensitive MAC address, disconnects it, logs a Disconnect activity and saves.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        [ServiceMethodDescription("Disconnect a panel")]
        [ServiceReturnType(typeof(DisconnectPanelResponse))]
        public object Post(DisconnectPanel request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var panel = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                    .Where(a => a.PanelMacAddress.ToLower() == request.MacAddress.ToLower()).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                // The disconnect is issued before the log row is added; if it throws, no activity
                // is recorded.
                webLink.DisconnectPanel(session, panel.PanelMacAddress);
                AdminLogFactory.PanelActivity(db, ActivityType.Disconnect, session, panel);

                // Persists the single Disconnect activity row added above.
                db.SaveChanges();

                return new DisconnectPanelResponse(panel.PanelMacAddress);
            }
        }
        #endregion

        #region Update Panels
        /// <summary>
        /// Regenerates configuration tables for one panel found by case-insensitive MAC address,
        /// then logs an Update activity and saves. The version number comes from the current UTC
        /// time, as in the multi-panel handler.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
        [ServiceMethodDescription("Update a single panel with new configuration data")]
        [ServiceReturnType(typeof(UpdatePanelsResponse))]
        public object Post(UpdatePanel request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var panel = db.Sites.FilterByPartitionAccess(session, Permissions.Update_Panel).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                    .Where(a => a.PanelMacAddress.ToLower() == request.MacAddress.ToLower()).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                // Table generation runs before the log row is added, so a throw here leaves no
                // Update activity behind.
                IOC.R<IByteTableScheduler>().GenerateTables(session, TableUpdateHelper.CalculateVersionNumber(DateTime.UtcNow), panel);

                AdminLogFactory.PanelActivity(db, ActivityType.Update, session, panel);

                db.SaveChanges();

                return new UpdatePanelResponse(panel.PanelMacAddress);
            }
        }
        #endregion

        #region Miscellaneous Functions
        /// <summary>
        /// Sends the reset-all-APB command to one panel found by case-insensitive MAC address. Like
        /// FirmwareUpdateMode, it writes no activity row and does not call SaveChanges.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        [ServiceMethodDescription("Request the panel reset all users apb locations")]
        [ServiceReturnType(typeof(ResetAllAPBResponse))]
        public object Post(ResetAllAPB request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var panel = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                    .Where(a => a.PanelMacAddress.ToLower() == request.MacAddress.ToLower()).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                // Only the MAC address goes to webLink; no door or user data from the database is
                // involved.
                webLink.ResetAllAPB(session, panel.PanelMacAddress);

                return new ResetAllAPBResponse(panel.PanelMacAddress);
            }
        }

        /// <summary>
        /// Asks one panel for its clock time. The returned GetTimeResponse carries only the panel's
        /// MAC address and holds no time value, and nothing is written to the database.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        [ServiceMethodDescription("Request time for a panel. The response is sent via a notification")]
        [ServiceReturnType(typeof(GetTimeResponse))]
        public object Post(GetTime request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var panel = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                    .Where(a => a.PanelMacAddress.ToLower() == request.MacAddress.ToLower()).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                // The request to the panel is issued here; this handler returns without waiting
                // for any time value.
                webLink.GetPanelTime(session, panel.PanelMacAddress);

                return new GetTimeResponse(panel.PanelMacAddress);
            }
        }
        #endregion

        #region Pulse Doors
        /// <summary>
        /// Pulses doors chosen either by site or by explicit door ids. A set SiteId takes
        /// precedence over DoorIds, and a request with neither returns a validation error naming
        /// both fields. Matching doors are grouped by their panel's MAC address so webLink gets one
        /// list of door indexes per panel.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Pulse_Door)]
        [ServiceMethodDescription("Pulse a door")]
        [ServiceReturnType(typeof(PulseDoorResponse))]
        public object Post(PulseDoor request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Typed as IQueryable so the branch below can add OfType and site filters that
                // still run in the database.
                IQueryable<HardwarePanel> panels = db.Sites.FilterByPartitionAccess(session, Permissions.Pulse_Door)
                    .FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();

                Dictionary<string, List<Door>> byPanel;

                // Site branch: all non-deleted doors on door panels at that site. Doors on
                // non-door panels are excluded by the OfType filter on DoorPanel.
                if (request.SiteId != null)
                {
                    byPanel = panels.Where(a => a.SiteId == request.SiteId).OfType<DoorPanel>().SelectMany(a => a.Doors).FilterSoftDeleted().OfType<Door>()
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else if (request.DoorIds != null && request.DoorIds.Count > 0)
                {
                    var doorIds = request.DoorIds.ToArray();

                    // Id branch: ids that are unknown, deleted, or on a site the session cannot
                    // reach simply drop out, so asking for ids 5 and 9 when only 5 is reachable
                    // pulses just door 5.
                    byPanel = panels.OfType<DoorPanel>().SelectMany(a => a.Doors).FilterSoftDeleted().OfType<Door>().Where(a => doorIds.Contains(a.Id))
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("SiteId or DoorIds must be specified", new[] { "SiteId", "DoorIds" }));
                }

                // A dictionary with no keys means no door matched either branch; nothing is sent
                // to any panel in that case.
                if (byPanel.Count() == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Doors Found"));
                }

                // Each panel entry is converted to its door indexes. For example, doors with
                // IndexOnPanel 4 and 7 on panel AA and door 2 on panel BB become {AA: [4, 7], BB:
                // [2]}.
                webLink.PulseDoors(session, byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()));

                // Adds one PulseDoor activity row per door, after the command has been sent.
                foreach (var panel in byPanel)
                {
                    foreach (var door in panel.Value)
                    {
                        AdminLogFactory.AdministratorOverrideActivity(db, ActivityType.PulseDoor, session, door, OverrideTypes.Resume, DoorTimeZoneMode.Lockdown);
                    }
                }

                // Commits all door activity rows at once; if webLink threw above, none of them are
                // saved.
                db.SaveChanges();

                // The response repeats the same MAC-to-index mapping that was sent to the panels.
                return new PulseDoorResponse
                {
                    DoorsByPanel = byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList())
                };
            }
        }
        #endregion

        #region Resume Doors

        /// <summary>
        /// Resumes overridden doors, with the same site-or-ids selection, grouping and error cases
        /// as PulseDoor, and logs a ResumeDoor activity for each door.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Door)]
        [ServiceMethodDescription("Resume a door")]
        [ServiceReturnType(typeof(ResumeDoorResponse))]
        public object Post(ResumeDoor request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                IQueryable<HardwarePanel> panels = db.Sites.FilterByPartitionAccess(session, Permissions.Override_Door)
                    .FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();

                Dictionary<string, List<Door>> byPanel;

                if (request.SiteId != null)
                {
                    // Here OfType is applied before the site filter, but the result matches the
                    // PulseDoor site branch: non-deleted doors on door panels at that site.
                    byPanel = panels.OfType<DoorPanel>().Where(a => a.SiteId == request.SiteId).SelectMany(a => a.Doors).FilterSoftDeleted().OfType<Door>()
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else if (request.DoorIds != null && request.DoorIds.Count > 0)
                {
                    var doorIds = request.DoorIds.ToArray();

                    byPanel = panels.OfType<DoorPanel>().SelectMany(a => a.Doors).FilterSoftDeleted().OfType<Door>().Where(a => doorIds.Contains(a.Id))
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("SiteId or DoorIds must be specified", new[] { "SiteId", "DoorIds" }));
                }

                if (byPanel.Count() == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Doors Found"));
                }

                // Sends one index list per panel MAC address, built in the same way as for
                // pulsing.
                webLink.ResumeOverriddenDoors(session, byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()));

                foreach (var panel in byPanel)
                {
                    foreach (var door in panel.Value)
                    {
                        AdminLogFactory.AdministratorOverrideActivity(db, ActivityType.ResumeDoor, session, door, OverrideTypes.Resume, DoorTimeZoneMode.Lockdown);
                    }
                }

                db.SaveChanges();

                return new ResumeDoorResponse
                {
                    DoorsByPanel = byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList())
                };
            }
        }
        #endregion

        #region Override Inputs

        /// <summary>
        /// Overrides or resumes panel inputs chosen by site or by input ids. SiteId takes
        /// precedence, and only inputs on IO panels whose InputUsageVal equals inputToUseIO are
        /// eligible. The request's OverrideType decides both the log activity type and the command
        /// sent.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Output)]
        [ServiceMethodDescription("Override a input")]
        [ServiceReturnType(typeof(OverrideInputResponse))]
        public object Post(OverrideInput request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Inputs whose InputUsageVal differs from this value are never selected by either
                // branch below.
                int inputToUseIO = 16;

                IQueryable<HardwarePanel> panels = db.Sites.FilterByPartitionAccess(session, Permissions.Override_Output)
                    .FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();

                Dictionary<string, List<PanelInputConfiguration>> byPanel;

                if (request.SiteId != null)
                {
                    // Site branch: every eligible input on that site's panels, grouped by the
                    // owning panel's MAC address.
                    byPanel = panels.Where(a => a.SiteId == request.SiteId).SelectMany(a => a.InputConfigurationItems).Where(a =>
                        a.ParentPanel is IOPanel && a.InputUsageVal == inputToUseIO)
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else if (request.InputIds != null && request.InputIds.Count > 0)
                {
                    var inputIds = request.InputIds.ToArray();

                    // Id branch: a requested id whose input is not on an IO panel, has another
                    // usage value, or is out of reach is silently dropped; if all are dropped, the
                    // No Inputs Found error follows.
                    byPanel = panels.SelectMany(a => a.InputConfigurationItems).Where(a =>
                        a.ParentPanel is IOPanel && a.InputUsageVal == inputToUseIO && inputIds.Contains(a.Id))
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("SiteId or InputIds must be specified", new[] { "SiteId", "InputIds" }));
                }

                if (byPanel.Count() == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Inputs Found"));
                }

                // Log rows are added before the command is sent; they are only persisted if
                // webLink returns normally and SaveChanges then runs.
                foreach (var panel in byPanel)
                {
                    foreach (var input in panel.Value)
                    {
                        if (request.OverrideType == InputOverrideType.Resume)
                        {
                            AdminLogFactory.AdministratorOverrideInputActivity(db, ActivityType.ResumeInput, session, input);
                        }
                        else
                        {
                            AdminLogFactory.AdministratorOverrideInputActivity(db, ActivityType.OverrideInput, session, input);
                        }
                    }
                }

                // Sends the per-panel input indexes together with the requested OverrideType, so
                // one call either overrides or resumes all selected inputs.
                webLink.OverrideInputs(session, byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()), request.OverrideType);

                // Commits the ResumeInput or OverrideInput rows for every input.
                db.SaveChanges();

                return new OverrideInputResponse
                {
                    InputIds = byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()),
                    OverrideType = request.OverrideType
                };
            }
        }
        #endregion

        #region Override Relays

        /// <summary>
        /// Overrides or resumes relays chosen by site or by relay ids, with SiteId taking
        /// precedence. Relays whose RelayUsageVal equals ignoreRelay are left out in both branches.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Output)]
        [ServiceMethodDescription("Override a relay")]
        [ServiceReturnType(typeof(OverrideRelayResponse))]
        public object Post(OverrideRelay request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Relays with this RelayUsageVal are excluded from every selection below.
                int ignoreRelay = 15;

                IQueryable<HardwarePanel> panels = db.Sites.FilterByPartitionAccess(session, Permissions.Override_Output)
                    .FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();

                Dictionary<string, List<PanelRelayConfiguration>> byPanel;

                if (request.SiteId != null)
                {
                    // Site branch: every non-excluded relay on that site's panels, grouped by
                    // panel MAC address. Unlike the door and floor queries, no soft-delete filter
                    // is applied to the relay rows themselves.
                    byPanel = panels.Where(a => a.SiteId == request.SiteId).SelectMany(a => a.RelayConfigurationItems).Where(a =>
                            a.RelayUsageVal != ignoreRelay).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else if (request.RelayIds != null && request.RelayIds.Count > 0)
                {
                    var relayIds = request.RelayIds.ToArray();

                    byPanel = panels.SelectMany(a => a.RelayConfigurationItems).Where(a =>
                        a.RelayUsageVal != ignoreRelay && relayIds.Contains(a.Id))
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("SiteId or RelayIds must be specified", new[] { "SiteId", "RelayIds" }));
                }

                if (byPanel.Count() == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Relays Found"));
                }

                foreach (var panel in byPanel)
                {
                    foreach (var entry in panel.Value)
                    {
                        // Both resume variants are logged as ResumeRelay; every other OverrideType
                        // is logged as OverrideRelay.
                        if (request.OverrideType == RelayOverrideType.ResumeLastState ||
                            request.OverrideType == RelayOverrideType.ResumeLastSchedule)
                        {
                            AdminLogFactory.AdministratorOverrideRelayActivity(db, ActivityType.ResumeRelay, session, entry);
                        }
                        else
                        {
                            AdminLogFactory.AdministratorOverrideRelayActivity(db, ActivityType.OverrideRelay, session, entry);
                        }
                    }
                }

                // As with inputs, the log rows already exist in the context when the command is
                // sent, and SaveChanges runs only after it returns.
                webLink.OverrideRelays(session, byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()), request.OverrideType);

                db.SaveChanges();

                return new OverrideRelayResponse
                {
                    RelayIds = byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()),
                    OverrideType = request.OverrideType
                };
            }
        }
        #endregion

        #region Resume Floors

        /// <summary>
        /// Resumes overridden elevator floors chosen by site or floor ids, with SiteId taking
        /// precedence. Floors are grouped by the MAC address of the panel that owns their elevator,
        /// and each floor is turned into a single relay number for the panel.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Floor)]
        [ServiceMethodDescription("resume a floor")]
        [ServiceReturnType(typeof(ResumeFloorResponse))]
        public object Post(ResumeFloor request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Only elevator panels are considered, so floors can be reached through their
                // Elevators collection.
                IQueryable<ElevatorPanel> panels = db.Sites.FilterByPartitionAccess(session, Permissions.Override_Floor)
                    .FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().OfType<ElevatorPanel>();

                Dictionary<string, List<Floor>> byPanel;

                if (request.SiteId != null)
                {
                    // Both elevators and floors go through the soft-delete filter, so a live floor
                    // under a deleted elevator is excluded.
                    byPanel = panels.Where(a => a.SiteId == request.SiteId).SelectMany(a => a.Elevators).FilterSoftDeleted()
                        .SelectMany(a => a.Floors).FilterSoftDeleted().GroupBy(a => a.Parent.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else if (request.FloorIds != null && request.FloorIds.Count > 0)
                {
                    var floorsIds = request.FloorIds.ToArray();

                    byPanel = panels.SelectMany(a => a.Elevators).FilterSoftDeleted().SelectMany(a => a.Floors)
                        .FilterSoftDeleted().Where(a => floorsIds.Contains(a.Id)).GroupBy(a => a.Parent.ParentPanel.PanelMacAddress)
                        .ToDictionary(a => a.Key, a => a.ToList());
                }
                else
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("SiteId or FloorIds must be specified", new[] { "SiteId", "FloorIds" }));
                }

                if (byPanel.Count() == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floors Found"));
                }

                // Each floor's relay number is (ExpanderIndex - 1) * 8 + RelayIndex. For example,
                // ExpanderIndex 2 with RelayIndex 3 gives 8 + 3 = 11, and ExpanderIndex 1 with
                // RelayIndex 5 gives 5.
                webLink.ResumeOverriddenFloors(session, byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList()));

                foreach (var panel in byPanel)
                {
                    foreach (var floor in panel.Value)
                    {
                        AdminLogFactory.AdministratorOverrideActivity(db, ActivityType.ResumeFloor, session, floor.Parent, floor, OverrideTypes.Resume, FloorTimeZoneMode.Lockdown);
                    }
                }

                db.SaveChanges();

                return new ResumeFloorResponse
                {
                    FloorsByPanel = byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList())
                };
            }
        }
        #endregion

        #region Override Floors

        /// <summary>
        /// Overrides elevator floors with the same selection and relay-number formula as
        /// ResumeFloor. The request's TimeZoneMode, OverrideType and Minutes are passed to the
        /// panels, and each floor's log row records that OverrideType and TimeZoneMode.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Floor)]
        [ServiceMethodDescription("Override a floor")]
        [ServiceReturnType(typeof(OverrideFloorResponse))]
        public object Post(OverrideFloor request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                IQueryable<ElevatorPanel> panels = db.Sites.FilterByPartitionAccess(session, Permissions.Override_Floor)
                    .FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().OfType<ElevatorPanel>();

                Dictionary<string, List<Floor>> byPanel;

                if (request.SiteId != null)
                {
                    byPanel = panels.Where(a => a.SiteId == request.SiteId).SelectMany(a => a.Elevators).FilterSoftDeleted()
                        .SelectMany(a => a.Floors).FilterSoftDeleted().GroupBy(a => a.Parent.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else if (request.FloorIds != null && request.FloorIds.Count > 0)
                {
                    var floorsIds = request.FloorIds.ToArray();

                    byPanel = panels.SelectMany(a => a.Elevators).FilterSoftDeleted().SelectMany(a => a.Floors)
                        .FilterSoftDeleted().Where(a => floorsIds.Contains(a.Id)).GroupBy(a => a.Parent.ParentPanel.PanelMacAddress)
                        .ToDictionary(a => a.Key, a => a.ToList());
                }
                else
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("SiteId or FloorIds must be specified", new[] { "SiteId", "FloorIds" }));
                }

                if (byPanel.Count() == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floors Found"));
                }

                // The three request settings apply to every floor in this call; there is no
                // per-floor mode.
                webLink.OverrideFloors(session, byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList()),
                    request.TimeZoneMode, request.OverrideType, request.Minutes);

                foreach (var panel in byPanel)
                {
                    foreach (var floor in panel.Value)
                    {
                        // Logs against both the floor and its parent elevator (floor.Parent),
                        // using the requested override settings.
                        AdminLogFactory.AdministratorOverrideActivity(db, ActivityType.OverrideFloor, session, floor.Parent, floor, request.OverrideType, request.TimeZoneMode);
                    }
                }

                db.SaveChanges();

                return new OverrideFloorResponse
                {
                    FloorsByPanel = byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList()),
                    OverrideType = request.OverrideType,
                    TimeZoneMode = request.TimeZoneMode
                };
            }
        }
        #endregion
        
        #region Override Door
        /// <summary>
        /// Overrides doors chosen by site or door ids, with SiteId taking precedence. It sends
        /// TimeZoneMode, OverrideType and Minutes for all selected doors and logs each door with
        /// the requested override settings.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Door)]
        [ServiceMethodDescription("Override a door")]
        [ServiceReturnType(typeof(OverrideDoorResponse))]
        public object Post(OverrideDoor request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Restricted to door panels at the query level, so later steps can reach Doors
                // directly.
                IQueryable<DoorPanel> panels = db.Sites.FilterByPartitionAccess(session, Permissions.Override_Door)
                    .FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().OfType<DoorPanel>();

                Dictionary<string, List<Door>> byPanel;

                if (request.SiteId != null)
                {
                    byPanel = panels.Where(a => a.SiteId == request.SiteId).SelectMany(a => a.Doors).FilterSoftDeleted().OfType<Door>()
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else if (request.DoorIds != null && request.DoorIds.Count > 0)
                {
                    var doorIds = request.DoorIds.ToArray();

                    byPanel = panels.SelectMany(a => a.Doors).FilterSoftDeleted().OfType<Door>()
                        .Where(a => doorIds.Contains(a.Id)).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("SiteId or DoorIds must be specified", new[] { "SiteId", "DoorIds" }));
                }

                if (byPanel.Count() == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Doors Found"));
                }

                // The same MAC-to-index mapping is sent and later returned in the response.
                webLink.OverrideDoors(session, byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()), 
                    request.TimeZoneMode, request.OverrideType, request.Minutes);

                foreach (var panel in byPanel)
                {
                    foreach (var door in panel.Value)
                    {
                        AdminLogFactory.AdministratorOverrideActivity(db, ActivityType.OverrideDoor, session, door, request.OverrideType, request.TimeZoneMode);
                    }
                }

                db.SaveChanges();

                return new OverrideDoorResponse
                {
                    DoorsByPanel = byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()),
                    OverrideType = request.OverrideType,
                    TimeZoneMode = request.TimeZoneMode
                };
            }
        }
        #endregion

        #region Set door crises level
        /// <summary>
        /// Sets a crisis (security) level on doors chosen by site or door ids. The level must exist
        /// for the session's customer, and that check happens before any door lookup.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Door)]
        [ServiceMethodDescription("Set the crisis level on a door")]
        [ServiceReturnType(typeof(SetCrisisLevelOnDoorResponse))]
        public object Post(SetCrisisLevelOnDoor request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Looks up the customer's SecurityLevel whose Level equals the requested
                // CrisisLevel; null means the level is not defined for this customer.
                SecurityLevel securityLevel = db.SecurityLevels.BindCustomer(session.CustomerId).Where(a => a.Level == request.CrisisLevel).FirstOrDefault();

                if (securityLevel == null)
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("Crisis Level Not Found", new[] { "CrisisLevel" }));
                }
                
                // Door selection follows the same site-first, ids-second rules as the other door
                // handlers.
                IQueryable<DoorPanel> panels = db.Sites.FilterByPartitionAccess(session, Permissions.Override_Door)
                    .FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().OfType<DoorPanel>();

                Dictionary<string, List<Door>> byPanel;

                if (request.SiteId != null)
                {
                    byPanel = panels.Where(a => a.SiteId == request.SiteId).SelectMany(a => a.Doors).FilterSoftDeleted().OfType<Door>()
                        .GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else if (request.DoorIds != null && request.DoorIds.Count > 0)
                {
                    var doorIds = request.DoorIds.ToArray();

                    byPanel = panels.SelectMany(a => a.Doors).FilterSoftDeleted().OfType<Door>()
                        .Where(a => doorIds.Contains(a.Id)).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
                }
                else
                {
                    return ReturnValidationError(Request, Response, request, new
                        ValidationResult("SiteId or DoorIds must be specified", new[] { "SiteId", "DoorIds" }));
                }

                if (byPanel.Count() == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Doors Found"));
                }

                // The resolved SecurityLevel entity, not just the number, is passed along with the
                // per-panel door indexes.
                webLink.SetCrisisModeOnDoors(session, byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()), securityLevel);

                foreach (var panel in byPanel)
                {
                    foreach (var door in panel.Value)
                    {
                        // Each door gets an emergency lockdown activity row carrying the level
                        // number.
                        AdminLogFactory.AdministratorEmergencyLockdownActivity(db, session, door, securityLevel.Level);
                    }
                }

                db.SaveChanges();

                return new SetCrisisLevelOnDoorResponse
                {
                    DoorsByPanel = byPanel.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()),
                    CrisisLevel = request.CrisisLevel
                };
            }
        }
        #endregion

        #region Aperio GetVersion
        /// <summary>
        /// Requests the Aperio firmware version for the door with the given id. The returned
        /// response is empty; the handler only checks that the door is reachable and sends the
        /// request.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        [ServiceMethodDescription("Request Aperio version from a panel.  Has no impact on non-Aperio panels")]
        [ServiceReturnType(typeof(GetAperioVersionResponse))]
        public object Post(GetAperioVersion request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Projects the door's panel MAC address and its IndexOnPanel in the query, so no
                // full entities are loaded; the result is null when the id is unknown, deleted at
                // the panel or site level, or outside the session's partitions.
                var info = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().OfType<DoorPanel>().SelectMany(a => a.Doors)
                    .OfType<Door>().Where(a => a.Id == request.DoorId).Select(a => new { MacAddress = a.ParentPanel.PanelMacAddress, DoorIndex = a.IndexOnPanel }).FirstOrDefault();

                // The door itself is not passed through the soft-delete filter here, unlike the
                // override handlers.
                if (info == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Door Not Found"));
                }

                // The door index tells the panel which attached device the request is for.
                webLink.GetAperioFirmwareVersion(session, info.MacAddress, info.DoorIndex);

                return new GetAperioVersionResponse();
            }
        }
        #endregion

        #region Reset Aperio Device
        /// <summary>
        /// Resets the Aperio device on the door with the given id, using the same MAC and index
        /// lookup as GetAperioVersion. It returns an empty response and writes nothing to the
        /// database.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        [ServiceMethodDescription("Reset the Aperio device attached to a panel.  Has no impact on non-Aperio panels")]
        [ServiceReturnType(typeof(ResetAperioDeviceResponse))]
        public object Post(ResetAperioDevice request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var info = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().OfType<DoorPanel>().SelectMany(a => a.Doors)
                    .OfType<Door>().Where(a => a.Id == request.DoorId).Select(a => new { MacAddress = a.ParentPanel.PanelMacAddress, DoorIndex = a.IndexOnPanel }).FirstOrDefault();

                if (info == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Door Not Found"));
                }

                // Sends the reset to that panel for that door index.
                webLink.ResetAperioDevice(session, info.MacAddress, info.DoorIndex);

                return new ResetAperioDeviceResponse();
            }
        }
        #endregion

        #region Start Realtime Status
        /// <summary>
        /// Starts or renews a real-time status subscription for a set of panels. Panels are
        /// narrowed by optional PartitionIds and then by MacAddress, MacAddresses, or no filter, in
        /// that order of precedence. With ExistingId the existing subscription is renewed and
        /// topped up; otherwise a new subscription id is created. Each status-manager task is
        /// waited on before the response is built.
        /// </summary>
        [ServiceMethodDescription("Start receiving real-time status updates from a panel")]
        [ServiceReturnType(typeof(StartRealtimeStatusResponse))]
        [RequiresAccessToAnyPartition(Permissions.View_Status)]
        public object Post(StartRealtimeStatus request)
        {

            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {

                // Sites are filtered first, so PartitionIds can only narrow the sites the session
                // may already view, never widen them.
                var allSitesPartitionPanels = db.Sites.FilterByPartitionAccess(session, Permissions.View_Status).FilterSoftDeleted();

                // A null or empty PartitionIds list leaves every viewable site in scope.
                if (request.PartitionIds != null && request.PartitionIds.Count > 0)
                {
                    allSitesPartitionPanels = allSitesPartitionPanels.Where(e => request.PartitionIds.Contains(e.PartitionId));
                }

                var panelsInScope = allSitesPartitionPanels.SelectMany(a => a.Panels).FilterSoftDeleted();

                List<HardwarePanel> panels = null;

                // A single MacAddress wins over the MacAddresses list; the comparison upper-cases
                // both sides, so case does not matter.
                if (!string.IsNullOrEmpty(request.MacAddress))
                {
                    panels = panelsInScope.Where(a => a.PanelMacAddress.ToUpper() == request.MacAddress.ToUpper()).ToList();
                }
                else if (request.MacAddresses != null && request.MacAddresses.Count > 0)
                {
                    // Request addresses are upper-cased once here so the database side only needs
                    // upper-casing per row.
                    var modList = request.MacAddresses.Select(a => a.ToUpper()).ToList();
                    panels = panelsInScope.Where(a => modList.Contains(a.PanelMacAddress.ToUpper())).ToList();
                }
                else
                {
                    panels = panelsInScope.ToList();
                }

                // Renewal path: the existing subscription id is reused rather than a new one being
                // created.
                if (request.ExistingId != null)
                {
                    // Panel ids are cast to uint for the status manager; the Renew result has one
                    // entry per id with a Success flag.
                    var taskRenew = IOC.R<IStatusManager>().Renew(session, request.ExistingId.Value, panels.Select(a => (uint)a.Id).ToArray());
                    taskRenew.Wait();

                    if (taskRenew.IsFaulted)
                    {
                        throw taskRenew.Exception.InnerException;
                    }

                    // Collects the ids whose renewal reported no success so they can be subscribed
                    // again.
                    var removed = taskRenew.Result.Where(a => !a.Success);

                    // Subscribes only those failed ids under the same existing id; if every
                    // renewal succeeded this passes an empty array. The id returned by this call
                    // becomes the response Id.
                    var taskSubscribe = IOC.R<IStatusManager>().Subscribe(request.ExistingId.Value, session, request.StatusMode, removed.Select(a => a.Id).ToArray());
                    taskSubscribe.Wait();

                    if (taskSubscribe.IsFaulted)
                    {
                        throw taskSubscribe.Exception.InnerException;
                    }

                    return new StartRealtimeStatusResponse
                    {
                        StatusMode = request.StatusMode,
                        Id = taskSubscribe.Result
                    };
                }
                else
                {
                    // New subscription for all panels in scope; the id returned by the status
                    // manager identifies it in later renewals.
                    var task = IOC.R<IStatusManager>().Subscribe(session, request.StatusMode, panels.Select(a => (uint)a.Id).ToArray());
                    task.Wait();

                    if (task.IsFaulted)
                    {
                        throw task.Exception.InnerException;
                    }

                    return new StartRealtimeStatusResponse
                    {
                        StatusMode = request.StatusMode,
                        Id = task.Result
                    };
                }
            }
        }

        /// <summary>
        /// Accepts a stop request and returns an empty response without reading the session, the
        /// database or the status manager.
        /// </summary>
        [ServiceMethodDescription("Stop receiving real-time status updates from a panel")]
        [ServiceReturnType(typeof(StopRealtimeStatusResponse))]
        [RequiresAccessToAnyPartition(Permissions.View_Status)]
        [NotDocumented]
        public object Post(StopRealtimeStatus request)
        {
            return new StopRealtimeStatusResponse();
        }
        #endregion

        /// <summary>
        /// Splits the customer's installed, non-deleted panels that the session may view into those
        /// currently connected and those not, with both lists holding upper-cased MAC addresses.
        /// </summary>
        [ServiceMethodDescription("Get list of panels online and communicating")]
        [ServiceReturnType(typeof(PanelsOnlineResponse))]
        public object Get(PanelsOnline request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // The panel state manager supplies the live connection list; the database supplies
                // the set of panels the caller may see.
                var stateManager = IOC.R<IPanelStateManager>();

                // allPanels stays a query, not a list, so each use below runs against this
                // database context; those uses must stay inside the using block, before the
                // context is disposed.
                var allPanels = db.Panels.BindCustomer(session.CustomerId)
                    .FilterByPartitionAccess(session, Permissions.View_Status)
                    .FilterSoftDeleted().Where(a => a.Installed)
                    .Select(a => a.PanelMacAddress.ToUpper());

                // The async Connected call runs on a pool thread and is waited on, so this GET
                // blocks until the connection list is available.
                var task = Task.Run(async () => await stateManager.Connected(session));
                task.Wait();
                
                // A connected entry counts only if it has a MAC address, belongs to the session's
                // customer and matches one of allPanels. For example, with allPanels {A, B, C} and
                // connections {A, X}, online is [A] and X is dropped.
                var connectedPanels = task.Result.Where(a => a.MacAddress != null && a.CustomerId == session.CustomerId && allPanels.Contains(a.MacAddress.ToUpper())).Select(a => a.MacAddress.ToUpper()).ToList();

                // Offline is every visible panel not found online; with the example above that
                // gives [B, C].
                return new PanelsOnlineResponse
                {
                    PanelsOnline = connectedPanels,
                    PanelsOffline = allPanels.Where(a => !connectedPanels.Contains(a)).ToList()
                };
            }
        }

        

        /// <summary>
        /// Pushes a table-update status message over SignalR to two groups, one for the panel's
        /// partition and one for its customer, both scoped by the session's tenant.
        /// </summary>
        private void TableUpdateRealtimeNotification(HardwarePanel panel, string message, bool isError = false)
        {
            // Group names share a tenant prefix; with TenantId 5 this is "tenant::5::".
            var groupName = "tenant::" + AdminSession.TenantId + "::";
            // With that prefix, PartitionId 3 and CustomerId 8 produce the groups
            // "tenant::5::partition::3" and "tenant::5::customer::8". Clients receive
            // tableUpdateStatus with the upper-cased MAC address and the message.
            RealtimeContext.Clients.Groups(new List<string>() { groupName + "partition::" + panel.PartitionId, groupName + "customer::" + panel.CustomerId }).tableUpdateStatus(panel.PanelMacAddress.ToUpper(), message);
        }

        /// <summary>
        /// Resolved from the IOC container when the service instance is created.
        /// </summary>
        private IByteTableManager byteTableManager = IOC.R<IByteTableManager>();
        /// <summary>
        /// Link to the panels used by every command handler above; it is resolved once per service
        /// instance when the instance is created.
        /// </summary>
        private IWebServerLink webLink = IOC.R<IWebServerLink>();
    }
}
