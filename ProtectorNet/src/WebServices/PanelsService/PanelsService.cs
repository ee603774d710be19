/*
 * Serves the panel management API: it lists, finds, creates, updates and deletes door, elevator
 * and I/O panels, reports free reader and strike ports, and manages panels that have connected but
 * are not registered. Most handlers open a MainDatabaseContext for the admin session and reach
 * panels through Sites, filtered by partition access and soft deletion, so a panel is visible only
 * when both it and its site are live and the session holds the needed permission. Add and update
 * handlers check their input first and return a validation error before SaveChanges is reached, so
 * a rejected request saves nothing. After a save, side systems such as byte tables, caches, live
 * connections, the change tracker and the unknown-panel tracker are updated by panel id or MAC
 * address.
 */
namespace ProtectorNet.WebServices.PanelsService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Configuration;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using ProtectorNet.BiDirectionalLink;
    using ProtectorNet.ByteTable;
    using ProtectorNet.CommServer;
    using ProtectorNet.Data;
    using ProtectorNet.Db;
    using ProtectorNet.Db.ModelBinder;
    using ProtectorNet.Licensing;
    using ProtectorNet.PanelChangeTracker;
    using ServiceStack.ServiceInterface;

    /// <summary>
    /// Every handler needs an authenticated session. The admin session read from the base class is
    /// passed to each database context the handler opens.
    /// </summary>
    [Authenticate] [ServiceDescription("Panels Service", "Manage panels")]
    public class PanelsService : HCServiceBase
    {
        /// <summary>
        /// Collaborators are resolved through IOC.R when the fields initialize, once per service
        /// instance, and every handler call on that instance shares them.
        /// </summary>
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>();

        /// <summary>
        /// Used only by Delete, to drop the live connection of a removed panel by its MAC address.
        /// </summary>
        private IWebServerLink webLink = IOC.R<IWebServerLink>();
        /// <summary>
        /// Used only by Delete, to evict the cached entries of a removed panel, keyed both by id
        /// and by MAC.
        /// </summary>
        private IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>();
        /// <summary>
        /// Cleared for the panel id after Add, so a new panel starts with no table data, and again
        /// after Delete.
        /// </summary>
        private IByteTableManager byteTableManager = IOC.R<IByteTableManager>();

        /// <summary>
        /// Used only by Delete. Pending changes are cleared for a partition when that partition has
        /// no live panel left.
        /// </summary>
        private IPanelChangeTracker panelChangeTracker = IOC.R<IPanelChangeTracker>(false);
        /// <summary>
        /// Holds panels that were seen but not registered. Add removes the new panel's MAC from it,
        /// and the two unknown-panel endpoints list and remove its entries.
        /// </summary>
        private IUnknownPanelTracker unknownPanelTracker = IOC.R<IUnknownPanelTracker>();

        /// <summary>
        /// Lists the panels the session may see and pages them by name, ascending. The request can
        /// narrow the list by filter, panel type and partition. The permission defaults to
        /// Manage_Panels; a caller that names another permission gets reduced GenericPanel records
        /// instead of full panel entities.
        /// </summary>
        [ServiceMethodDescription("Query Panels")]
        [ServiceReturnType(typeof(GenericPagedResponse<HardwarePanel>))]
        public object Get(QueryPanels request)
        {
            IAdminSession session = this.AdminSession;

            var perm = request.Permission ?? Permissions.Manage_Panels;


            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                // Panels are reached through Sites, so partition access is checked on the site.
                // Soft-deleted rows are removed at both levels, so a live panel under a deleted
                // site is not listed.
                var q = Db.Sites.IncludeProperties("PanelModel")
                    .FilterByPartitionAccess(session, perm)
                    .FilterSoftDeleted()
                    .SelectMany(f => f.Panels)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);

                

                // A null PanelType keeps every kind of panel. A classification other than the
                // three cases also leaves the query unfiltered.
                if (request.PanelType.HasValue)
                {
                    switch (request.PanelType.Value)
                    {
                        case PanelClassification.Door:
                            q = q.OfType<DoorPanel>();
                            break;
                        case PanelClassification.Elevator:
                            q = q.OfType<ElevatorPanel>();
                            break;
                        case PanelClassification.IO:
                            q = q.OfType<IOPanel>();
                            break;
                    }
                }

                // For any permission other than Manage_Panels the query runs here, and each panel
                // is copied into a GenericPanel that holds only eight basic fields. From this
                // point the partition filter, sorting and paging run in memory over that list
                // rather than in SQL.
                if (perm != Permissions.Manage_Panels)
                {
                    q = q.ToList().Select(b => new GenericPanel { Name = b.Name, Description = b.Description, SiteId = b.SiteId, Id = b.Id, CustomerId = b.CustomerId, PartitionId = b.PartitionId, PanelModelId = b.PanelModelId, IntegratedMotionEnabled = b.IntegratedMotionEnabled }).AsQueryable();
                }

                // This filter comes after the type and permission branches, so it applies to
                // either the SQL query or the in-memory projection.
                if (request.PartitionId.HasValue)
                {
                    q = q.Where(e => e.PartitionId == request.PartitionId);
                }

                return this.DefaultPagedResponse(q, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Builds the relay map for one elevator panel. The panel must be a live ElevatorPanel in a
        /// live site where the session can manage panels; otherwise the handler returns a 'No Panel
        /// Found' validation error.
        /// </summary>
        [ServiceMethodDescription("Find a specific elevator panels floor map")]
        [ServiceReturnType(typeof(GenericFindResponse<ElevatorRelayMap>))]
        public object Get(FindElevatorPanelFloorMap request)
        {
            IAdminSession session = this.AdminSession;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                var record = Db.Sites
                    .FilterByPartitionAccess(session, Permissions.Manage_Panels)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
                    .FirstOrDefault(a => a.Id == request.Id);

                if (record == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                // The panel's Elevators collection is replaced before CreateRelayMap is called.
                // The join with Floors keeps only elevators of this panel that are not deleted and
                // have at least one floor that is not deleted.
                record.Elevators = Db.Elevators.SelectMany(el => el.Floors, (el, f) => new { el, f }).Where(a => a.el.ParentPanelId == record.Id && a.el.DeletedOn == null && a.f.DeletedOn == null).Select(a => a.el).ToList();

                return new GenericFindResponse<ElevatorRelayMap>(record.CreateRelayMap());
            }
        }

        /// <summary>
        /// Returns one panel by id. With the default Manage_Panels permission it returns the full
        /// entity, typed as ElevatorPanel or DoorPanel where the panel is one, so the response
        /// carries the subclass. With any other permission it returns only a GenericPanel copy of
        /// the basic fields.
        /// </summary>
        [ServiceMethodDescription("Find a specific panel")]
        [ServiceReturnType(typeof(GenericFindResponse<HardwarePanel>))]
        public object Get(FindPanel request)
        {
            IAdminSession session = this.AdminSession;

            // A request that names no permission is checked against Manage_Panels, and that is
            // also the only permission that returns the full entity below.
            var perm = request.Permission ?? Permissions.Manage_Panels;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                var record = Db.Sites
                .FilterByPartitionAccess(session, perm)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .FirstOrDefault(a => a.Id == request.Id);


                if (record == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                if (perm != Permissions.Manage_Panels)
                {
                    // The copy replaces the tracked entity in the response, so subclass data and
                    // fields outside these eight are not returned to callers with a reduced
                    // permission.
                    record = new GenericPanel { Name = record.Name, Description = record.Description, SiteId = record.SiteId, Id = record.Id, CustomerId = record.CustomerId, PartitionId = record.PartitionId, PanelModelId = record.PanelModelId, IntegratedMotionEnabled = record.IntegratedMotionEnabled };

                    return new GenericFindResponse<HardwarePanel>(record);
                }

                // The type checks run in this order. Any other panel kind, such as an IOPanel,
                // falls through to the plain HardwarePanel response.
                if (record is ElevatorPanel)
                {
                    return new GenericFindResponse<ElevatorPanel>(record as ElevatorPanel);
                }

                if (record is DoorPanel)
                {
                    return new GenericFindResponse<DoorPanel>(record as DoorPanel);
                }

                return new GenericFindResponse<HardwarePanel>(record);
            }
        }

        /// <summary>
        /// Returns the input configuration of one panel, ordered by IndexOnPanel. Door panels and
        /// I/O panels read different tables, and any other kind of panel gets an empty response.
        /// </summary>
        [ServiceMethodDescription("Query input configuration for a specific door panel")]
        [ServiceReturnType(typeof(QueryPanelInputsResponse<>))]
        public object Get(QueryPanelInputs request)
        {
            IAdminSession session = this.AdminSession;

            var perm = request.Permission ?? Permissions.Manage_Panels;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                // Door panel inputs are limited to InputUsageVal values below this cut-off.
                // QueryPanelRelays uses the same value to limit relay usages.
                int cutOff = 15;

                var panel = Db.Sites
                .FilterByPartitionAccess(session, perm)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted().Where(a => a.Id == request.Id)
                .FirstOrDefault();

                if (panel == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                if (panel is DoorPanel)
                {
                    // Index 0 is excluded for door panels, and UpdateDoorIO also skips index 0.
                    // I/O panels return every input, including index 0.
                    var list = Db.ODMInputConfigurationItems.Where(a => a.ParentPanelId == panel.Id && a.InputUsageVal < cutOff && a.IndexOnPanel > 0).OrderBy(a => a.IndexOnPanel).ToList();
                    return new QueryPanelInputsResponse<ODMInputConfiguration>() { Results = list.ToList() };
                }

                if (panel is IOPanel)
                {
                    var list = Db.IOInputConfigurationItems.Where(a => a.ParentPanelId == panel.Id).OrderBy(a => a.IndexOnPanel).ToList();
                    return new QueryPanelInputsResponse<IOInputConfiguration>() { Results = list.ToList() };
                }

                // Elevator panels and any other kind reach this line and get a response with
                // Results left unset.
                return new QueryPanelInputsResponse<ODMInputConfiguration>();
            }
        }

        /// <summary>
        /// Counterpart of the input query for relays. Door panels return relays with RelayUsageVal
        /// below the cut-off, I/O panels return all relays, and other kinds get an empty response.
        /// Unlike the input query, the permission here is always Manage_Panels.
        /// </summary>
        [ServiceMethodDescription("Query relay configuration for a specific door panel")]
        [ServiceReturnType(typeof(QueryPanelRelaysResponse<>))]
        [RequiresAccessToAnyPartition(Db.Permissions.Manage_Panels)]
        public object Get(QueryPanelRelays request)
        {
            IAdminSession session = this.AdminSession;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                int cutOff = 15;

                var panel = Db.Sites
                .FilterByPartitionAccess(session, Permissions.Manage_Panels)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted().Where(a => a.Id == request.Id)
                .FirstOrDefault();

                if (panel == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                if (panel is DoorPanel)
                {
                    // Relays are not filtered on index 0, unlike door panel inputs.
                    var list = Db.ODMRelayConfigurationItems.Where(a => a.ParentPanelId == panel.Id && a.RelayUsageVal < cutOff).OrderBy(a => a.IndexOnPanel).ToList();
                    return new QueryPanelRelaysResponse<ODMRelayConfiguration>() { Results = list.ToList() };
                }

                if (panel is IOPanel)
                {
                    var list = Db.IORelayConfigurationItems.Where(a => a.ParentPanelId == panel.Id).OrderBy(a => a.IndexOnPanel).ToList();
                    return new QueryPanelRelaysResponse<IORelayConfiguration>() { Results = list.ToList() };
                }

                return new QueryPanelRelaysResponse<ODMRelayConfiguration>();
            }
        }

        /// <summary>
        /// Creates a panel of the model's type in a site of the session's customer. Checks run in
        /// this order: customer, model, license support for elevator and I/O firmware, expander
        /// count, site access, name unique within the site, MAC unique within the customer. Door
        /// panels get default inputs and relays, I/O panels get 64 inputs and 64 outputs, and ODM
        /// or TDM models can have doors added automatically up to the license limit.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        [ServiceMethodDescription("Add a panel")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddPanel request)
        {
            var session = this.AdminSession;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                // The customer comes from the session, not the request, so the panel is always
                // created under the caller's own customer.
                Customer customer = Db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefault();
                if (customer == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Customer Specified"));
                }

                // Models are looked up by id alone; the model decides the entity subclass, the
                // license checks, the wireless fields and automatic door creation.
                PanelModel panelModel = Db.PanelModels.Where(a => a.Id == request.PanelModelId).FirstOrDefault();
                if (panelModel == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Panel Model Specified"));
                }

                // License status is read once and used both for the firmware checks and for the
                // door limit further down.
                LicenseInfo licenseInfo = this.licenseManager.Status(customer);

                if (panelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64 && !licenseInfo.SupportsElevator)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Your license is not valid for elevator panels.")));
                }
                if (panelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 && !licenseInfo.SupportsIO)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Your license is not valid for I/O panels.")));
                }

                // Only I/O and elevator firmware need expanders. For them a missing value, 0, or
                // anything above 8 is refused; for example 9 fails and 1 through 8 pass. Other
                // firmware skips the check whatever value was sent.
                if (!request.NumberOfIO8Expanders.HasValue || request.NumberOfIO8Expanders == 0 || request.NumberOfIO8Expanders > 8)
                {
                    if (panelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 || panelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64)
                    {
                        return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Expanders must be a value between 1 and 8"),new[] { "NumberOfIO8Expanders" }));
                    }
                }

                // The site must be live and in a partition where the session can manage panels.
                // Partition is included because the new panel and any default time zones are
                // placed in the site's partition.
                Site site = Db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Panels).Include(f => f.Partition).FilterSoftDeleted().Where(a => a.Id == request.SiteId).FirstOrDefault();
                if (site == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Site Specified"));
                }

                // Names are compared without case and only against live panels of the target site.
                // So 'Lobby' and 'LOBBY' clash within one site but may exist in different sites.
                if (Db.Panels.BindCustomer(session.CustomerId).FilterSoftDeleted().Where(a => a.SiteId == request.SiteId && a.Name.ToLower() == request.Name.ToLower()).Any())
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("A Panel with this name already exists. Panel Names must be unique.") );
                }

                // MAC uniqueness covers all live panels of the customer across every site and
                // partition, and also ignores case.
                if (Db.Panels.BindCustomer(session.CustomerId).FilterSoftDeleted().Where(a => a.PanelMacAddress.ToLower() == request.PanelMacAddress.ToLower()).Any())
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("A Panel with this MAC Address already exists. Panel MAC Addresses must be unique.") );
                }

                HardwarePanel panel = null;

                // PanelType chooses the entity subclass, while the license and expander checks
                // above used FirmwareDeviceType.
                if (panelModel.PanelType == PanelClassification.Door)
                {
                    DoorPanel doorPanel = new DoorPanel(customer, site.Partition, panelModel, site, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword) { IntegratedMotionEnabled = panelModel.HasIntegratedMotion };
                    // Default inputs and relays must exist before the door contact adjustment
                    // below, since that step rewrites them.
                    doorPanel.SetupDefaultInputsAndRelays();

                    // remove the door contact from input if required
                    if (request.EnableDoorContact == false)
                    {
                        // ToList takes a snapshot of the inputs, and every input whose usage is
                        // door contact is set to disabled. This runs only when EnableDoorContact
                        // equals false.
                        foreach (PanelInputConfiguration input in doorPanel.InputConfigurationItems.ToList().Where(e => e.InputUsageVal == (int)IOInputUsageOld.Door_Contact))
                            input.InputUsageVal = (int)IOInputUsageOld.Disable;

                    }

                    panel = doorPanel;
                }
                else if (panelModel.PanelType == PanelClassification.Elevator)
                {
                    // The expander count was checked above for elevator firmware. The fallback of
                    // 1 applies only when a null value got past that check.
                    ElevatorPanel elevatorPanel = new ElevatorPanel(customer,site.Partition, panelModel, site, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword, request.NumberOfIO8Expanders ?? 1);
                    panel = elevatorPanel;
                }
                else if (panelModel.PanelType == PanelClassification.IO)
                {
                    IOPanel ioPanel = new IOPanel(customer, site.Partition, panelModel, site, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword, request.NumberOfIO8Expanders ?? 1);
                    panel = ioPanel;

                    IOInputConfiguration inputBase;
                    IORelayConfiguration relayBase;

                    // Creates 64 disabled inputs and 64 disabled outputs at indices 0 to 63, with
                    // one-based names: index 0 is 'Input 1' and index 63 is 'Output 64'.
                    for (int i = 0; i < 64; i++)
                    {
                        inputBase = new IOInputConfiguration { InputUsage = IOInputUsage.Disable, Name = "Input " + (i + 1), ParentPanel = ioPanel, Customer = customer, IndexOnPanel = i };
                        relayBase = new IORelayConfiguration { RelayUsage = IORelayUsage.Disable, Name = "Output " + (i + 1), ParentPanel = ioPanel, Customer = customer, IndexOnPanel = i };

                        ioPanel.InputConfigurationItems.Add(inputBase);
                        ioPanel.RelayConfigurationItems.Add(relayBase);
                    }

                    // The live input time zone with the lowest Id in the partition is looked up
                    // only to decide whether a default must be created. An existing zone is left
                    // unchanged.
                    InputTimeZone inputTimeZone = Db.InputTimeZones
                        .Where(a => a.PartitionId == site.Partition.Id && a.DeletedOn == null)
                        .OrderBy(a => a.Id)
                        .FirstOrDefault();

                    // When the partition has no live input time zone, a default is added that
                    // allows monitoring from 00:00 to 23:59 on all seven days. It is written by
                    // the same SaveChanges as the panel.
                    if (inputTimeZone == null)
                    {
                        inputTimeZone = new InputTimeZone("Always Monitored", "Input state change is always being monitored") { PartitionId = site.Partition.Id };
                        Db.InputTimeZones.Add(inputTimeZone);

                        inputTimeZone.TimeSpans.AddRange(new[] {
                                new InputTimeSpan() { DayOfWeek=DayOfWeek.Sunday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=InputTimeZoneMode.Allowed  },
                                new InputTimeSpan() { DayOfWeek=DayOfWeek.Monday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=InputTimeZoneMode.Allowed },
                                new InputTimeSpan() { DayOfWeek=DayOfWeek.Tuesday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=InputTimeZoneMode.Allowed },
                                new InputTimeSpan() { DayOfWeek=DayOfWeek.Wednesday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=InputTimeZoneMode.Allowed },
                                new InputTimeSpan() { DayOfWeek=DayOfWeek.Thursday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=InputTimeZoneMode.Allowed },
                                new InputTimeSpan() { DayOfWeek=DayOfWeek.Friday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=InputTimeZoneMode.Allowed  },
                                new InputTimeSpan() { DayOfWeek=DayOfWeek.Saturday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=InputTimeZoneMode.Allowed  }
                            });

                    }

                    // Output time zones follow the same rule. If the partition has none, a default
                    // that is on from 00:00 to 23:59 every day is created and saved with the
                    // panel.
                    OutputTimeZone outputTimeZone = Db.OutputTimeZones
                        .Where(a => a.PartitionId == site.Partition.Id && a.DeletedOn == null)
                        .OrderBy(a => a.Id)
                        .FirstOrDefault();

                    if (outputTimeZone == null)
                    {
                        outputTimeZone = new OutputTimeZone("Always On", "Output is always active") { PartitionId = site.Partition.Id };
                        Db.OutputTimeZones.Add(outputTimeZone);

                        outputTimeZone.TimeSpans.AddRange(new[] {
                                new OutputTimeSpan() { DayOfWeek=DayOfWeek.Sunday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=OutputTimeZoneMode.On  },
                                new OutputTimeSpan() { DayOfWeek=DayOfWeek.Monday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=OutputTimeZoneMode.On },
                                new OutputTimeSpan() { DayOfWeek=DayOfWeek.Tuesday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=OutputTimeZoneMode.On },
                                new OutputTimeSpan() { DayOfWeek=DayOfWeek.Wednesday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=OutputTimeZoneMode.On },
                                new OutputTimeSpan() { DayOfWeek=DayOfWeek.Thursday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=OutputTimeZoneMode.On },
                                new OutputTimeSpan() { DayOfWeek=DayOfWeek.Friday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=OutputTimeZoneMode.On  },
                                new OutputTimeSpan() { DayOfWeek=DayOfWeek.Saturday, StartTime=new DateTime(2012, 1, 1, 0, 0, 0), StopTime=new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState=OutputTimeZoneMode.On  }
                            });

                    }
                }

                // Settings shared by all panel kinds are applied only after the subclass is built.
                panel.TamperSensorEnabled = request.EnableTamperSensor;
                panel.Installed = request.Installed;
                
                // Wireless models need an SSID. The passphrase is stored encrypted and the
                // security type is copied as sent. An error here returns before SaveChanges, so
                // neither the panel nor the default time zones are saved.
                if (panelModel.HasIntegratedWifi)
                {
                    if (string.IsNullOrEmpty(request.WifiSSID))
                    {
                        return this.ReturnValidationError(Request, Response, request, new ValidationResult("An SSID is required for Wireless Panels.", new[] { "WifiSSID" }));
                    }
                    panel.WifiSSID = request.WifiSSID;
                    panel.WifiPassphrase = request.WifiPassphrase.AsEncrypted();
                    panel.WifiSecurityType = request.WifiSecurityType;
                }

                // The numeric mode from the request is cast straight to TCPConnectionMode. Only
                // Static requires the address fields to be checked and copied.
                panel.ConnectionMode = (TCPConnectionMode)request.ConnectionModeVal;
                if (panel.ConnectionMode == TCPConnectionMode.Static)
                {
                    if (string.IsNullOrEmpty(request.PanelIPAddress))
                    {
                        return this.ReturnValidationError(Request, Response, request, new ValidationResult("An IP Address is required for static TCP configuration.", new[] { "PanelIPAddress" }));
                    }

                    if (string.IsNullOrEmpty(request.PanelSubnetMask))
                    {
                        return this.ReturnValidationError(Request, Response, request, new ValidationResult("An Subnet is required for static TCP configuration.", new[] { "PanelSubnetMask" }));
                    }

                    panel.PanelIPAddress = request.PanelIPAddress;
                    panel.PanelSubnetMask = request.PanelSubnetMask;
                    // Empty gateway and DNS values are stored as null rather than as empty
                    // strings.
                    panel.GatewayIPAddress = string.IsNullOrEmpty(request.GatewayIPAddress) ? (null) : (request.GatewayIPAddress);
                    panel.DnsIPAddress = string.IsNullOrEmpty(request.DnsIPAddress) ? (null) : (request.DnsIPAddress);
                }
                
                // The panel is tracked before the activity log call receives it. Nothing reaches
                // the database until SaveChanges further down.
                Db.Panels.Add(panel);

                AdminLogFactory.PanelActivity(Db, ActivityType.Add, session, panel);

                // autoAddCount is the number of doors the model supports. autoAddCountActual is
                // the number actually created; when the license lowers it, the response carries
                // the partial-add message.
                int autoAddCount = 0;
                int autoAddCountActual = 0;
                // Doors are added automatically only for ODM or TDM firmware, and only when the
                // request asks for it.
                if (panelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM || panelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM)
                {
                    if (request.AutoAddDoors)
                    {
                        autoAddCount = panelModel.NumOfDoorsSupported;
                        autoAddCountActual = panelModel.NumOfDoorsSupported;

                        int currentDoorCount = Db.Doors.BindCustomer(customer.Id).FilterSoftDeleted().Count();
                        int licensedDoors = licenseInfo.NumberOfDoorsSupported - (currentDoorCount + autoAddCount);

                        // The equality holds when the customer's live door count already equals
                        // the licensed number. For example, 10 licensed and 10 existing with 4 to
                        // add gives licensedDoors = -4, and the request is refused.
                        if (-licensedDoors == autoAddCount)
                        {
                            return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Your license is valid for {0} doors. This limit has been reached. In order to add additional doors your license will need to be upgraded.", licenseInfo.NumberOfDoorsSupported)));
                        }

                        if (licensedDoors<0)
                        {
                            autoAddCountActual=-licensedDoors;
                        }

                        // Names are generated from the panel name for exactly the number of doors
                        // to be created, and the loop below takes them by position.
                        var generatedDoorAndReaderNames = DoorNameGenerator.GenerateDoorNamesFromPanelName(request.Name, autoAddCountActual);

                        try
                        {
                            // A door time zone named 'Always Card Access' in the panel's partition
                            // is preferred. FirstOrDefault yields 0 when there is none, which
                            // triggers the fallback.
                            int doorTimeZoneId = Db.DoorTimeZones.FilterByPartitionAccess(session, Permissions.Manage_Doors).FilterSoftDeleted().Where(a => a.PartitionId == panel.PartitionId && a.Name == "Always Card Access").Select(a => a.Id).FirstOrDefault();
                            if (doorTimeZoneId == 0)
                            {
                                // will auto set the first door time zone as a backup option
                                doorTimeZoneId = Db.DoorTimeZones.FilterByPartitionAccess(session, Permissions.Manage_Doors).FilterSoftDeleted().Where(a => a.PartitionId == panel.PartitionId).Select(a => a.Id).First();
                            }

                            // Holiday groups follow the same rule: the group named 'No Holidays'
                            // first, otherwise the partition's first live group, which First
                            // requires to exist.
                            int holidayGroupId = Db.HolidayDoorGroups.FilterByPartitionAccess(session, Permissions.Manage_Doors).FilterSoftDeleted().Where(a => a.PartitionId == panel.PartitionId && a.Name == "No Holidays").Select(a => a.Id).FirstOrDefault();
                            if (holidayGroupId == 0)
                            {
                                holidayGroupId = Db.HolidayDoorGroups.FilterByPartitionAccess(session, Permissions.Manage_Doors).FilterSoftDeleted().Where(a => a.PartitionId == panel.PartitionId).Select(a => a.Id).First();
                            }

                            // Door i gets door index i-1 and its inside reader gets index i-1. So
                            // two doors are created at indices 0 and 1, each with its reader on
                            // the same index.
                            for (int i = 1; i <= autoAddCountActual; i++)
                            {
                                DoorHelpers.AddDoor(
                                    session,
                                    Db,
                                    customer,
                                    panel as DoorPanel,
                                    new AddDoorWithPanel()
                                {
                                    Description = "Automatically Added Door",
                                    DoorTimeZoneId = doorTimeZoneId,
                                    HolidayTimeZoneGroupId = holidayGroupId,
                                    Name = generatedDoorAndReaderNames.ElementAt(i - 1).DoorName,
                                    IndexOnPanel = i - 1,
                                    InsideReaderIndexOnPanel = i - 1,
                                    InsideReaderName = generatedDoorAndReaderNames.ElementAt(i - 1).ReaderName,
                                    InsideReaderDescription = "Automatically Added Reader",
                                });
                            }
                        }
                        catch (ValidationErrorException valEx)
                        {
                            // Validation results raised by the door helper become the response,
                            // and the SaveChanges below is skipped.
                            return this.ReturnValidationError(Request, Response, request, valEx.ValidationResults);
                        }
                    }
                }


                // Everything tracked so far, including the panel, log entry, default time zones
                // and doors, is written in this one call. The panel.Id used for the byte table and
                // the response is read only after it.
                Db.SaveChanges();

                // Clear Panel Data            
                this.byteTableManager.ClearTableData(session, (uint)panel.Id);
                // The MAC now belongs to a registered panel, so it is dropped from the
                // unknown-panel list.
                this.unknownPanelTracker.Remove(panel.PanelMacAddress);


                // When the license lowered the number of automatic doors, the Id is returned with
                // a message giving the licensed limit and the number actually added.
                if (request.AutoAddDoors && autoAddCountActual < autoAddCount)
                {
                    return new GenericAddResponse
                    {
                        Id = panel.Id,
                        Message = string.Format("Your license is valid for {0} doors. This limit has been reached. As a result only {1} doors were automatically added", licenseInfo.NumberOfDoorsSupported, autoAddCountActual)
                    };
                }


                return new GenericAddResponse { Id = panel.Id };
            }
        }

        /// <summary>
        /// Applies a property-by-property update to one panel through ModelBinder. Every panel kind
        /// gets the MAC, name and site checks, and door panels also get the motion check. A binding
        /// error arrives as InvalidPropertyValidationException and becomes a validation error.
        /// Otherwise the change is logged, the entity is validated and saved, and the response
        /// reports the number of changed rows.
        /// </summary>
        [ServiceMethodDescription("Update a door panel")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        public object Put(UpdatePanel request)
        {
            var session = this.AdminSession;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                HardwarePanel record = Db.Sites
                    .FilterByPartitionAccess(session, Permissions.Manage_Panels)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .FirstOrDefault(a => a.Id == request.Id);

                if (record == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                try
                {
                    if (record is DoorPanel)
                    {
                        // Break encryption on original data so that a it does not compare off record values with encryption an on record values without encryption
                        if (request.Properties.Any(a => a.Name == "WifiPassphrase"))
                        {
                            // An empty or missing passphrase is replaced with 'Not Set' before
                            // encryption, so the bound value is an encrypted string even when no
                            // passphrase was given. This happens only for door panels; other kinds
                            // bind the value as sent.
                            var prop = request.Properties.First(a => a.Name == "WifiPassphrase");
                            if (prop.Value == null || string.IsNullOrEmpty(prop.Value.ToString()))
                            {
                                prop.Value = "Not Set";
                            }
                            prop.Value = prop.Value.ToString().AsEncrypted();
                        }

                        DoorPanel doorPanel = record as DoorPanel;

                        // Each custom check is paired with the property it guards; for example,
                        // ValidateMacAddress guards PanelMacAddress and ValidateMotion guards
                        // IntegratedMotionEnabled.
                        ModelBinder.Bind(doorPanel, request.Properties, Db,
                            ModelBinderCustomCheck<DoorPanel>.Create(a => a.PanelMacAddress, this.ValidateMacAddress),
                            ModelBinderCustomCheck<DoorPanel>.Create(a => a.Name, this.ValidateUniqueName),
                            ModelBinderCustomCheck<DoorPanel>.Create(a => a.SiteId, this.ValidateSiteId),
                            ModelBinderCustomCheck<DoorPanel>.Create(a => a.IntegratedMotionEnabled, this.ValidateMotion)
                            );

                        // FindChanges runs after binding, so the log entry reflects the values
                        // just bound to the tracked entity.
                        AdminLogFactory.PanelActivity(Db, ActivityType.Modify, session, doorPanel, this.FindChanges<DoorPanel, int>(Db, record.Id, a => a.Entity.Id));
                    }
                    else if (record is ElevatorPanel)
                    {
                        // Elevator panels get the MAC, name and site checks but no motion check.
                        ElevatorPanel elevatorPanel = record as ElevatorPanel;

                        ModelBinder.Bind(elevatorPanel, request.Properties, Db,
                            ModelBinderCustomCheck<ElevatorPanel>.Create(a => a.PanelMacAddress, this.ValidateMacAddress),
                            ModelBinderCustomCheck<ElevatorPanel>.Create(a => a.Name, this.ValidateUniqueName),
                            ModelBinderCustomCheck<ElevatorPanel>.Create(a => a.SiteId, this.ValidateSiteId)
                            );
                        AdminLogFactory.PanelActivity(Db, ActivityType.Modify, session, elevatorPanel, this.FindChanges<ElevatorPanel, int>(Db, record.Id, a => a.Entity.Id));
                    }
                    else if (record is IOPanel)
                    {
                        IOPanel ioPanel = record as IOPanel;

                        // I/O panels get the same three checks as elevator panels.
                        ModelBinder.Bind(ioPanel, request.Properties, Db,
                            ModelBinderCustomCheck<IOPanel>.Create(a => a.PanelMacAddress, this.ValidateMacAddress),
                            ModelBinderCustomCheck<IOPanel>.Create(a => a.Name, this.ValidateUniqueName),
                            ModelBinderCustomCheck<IOPanel>.Create(a => a.SiteId, this.ValidateSiteId)
                            );
                        AdminLogFactory.PanelActivity(Db, ActivityType.Modify, session, ioPanel, this.FindChanges<IOPanel, int>(Db, record.Id, a => a.Entity.Id));
                    }
                }
                catch (InvalidPropertyValidationException ipvEx)
                {
                    return this.ReturnValidationError(Request, Response, request, ipvEx.ValidationResult);
                }


                // When Validate returns false the method returns null and nothing is saved.
                if (this.Validate(record))
                {
                    int changes = Db.SaveChanges();

                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }

                return null;
            }
        }

        /// <summary>
        /// Refuses to turn integrated motion on when the panel has more than one live reader,
        /// unless its firmware is TDM. A null value, a value that does not parse as a boolean, and
        /// false all pass. For example, 'true' on an ODM panel with two live readers fails, while
        /// the same request on TDM firmware passes.
        /// </summary>
        private ValidationResult ValidateMotion(MainDatabaseContext context, HardwarePanel record, PropertyInfo property, object value)
        {
            bool newValue = false;
            if (value != null && bool.TryParse(value.ToString(), out newValue))
            {
                if (newValue == true)
                {
                    if (record.Readers.Where(a => !a.DeletedOn.HasValue).Count() > 1 && record.PanelModel.FirmwareDeviceType != FirmwareVersion.FirmwareDeviceType.TDM)
                    {
                        return new ValidationResult("Motion may not be enabled if  more then one reader is present", new string[] { "IntegratedMotionEnabled" });
                    }
                }
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Accepts a new site only if it is live and in the panel's own partition, so an update
        /// cannot move a panel into another partition. Convert.ToInt32 turns a null value into 0,
        /// which is then looked up like any other id.
        /// </summary>
        private ValidationResult ValidateSiteId(MainDatabaseContext context, HardwarePanel record, PropertyInfo property, object value)
        {
            int newId = Convert.ToInt32(value);

            if (context.Sites.Where(a => a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Id == newId).FirstOrDefault() == null)
            {
                return new ValidationResult("Invalid Site Specified", new string[] { "SiteId" });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Fails when another live panel of the same customer already uses this MAC, compared
        /// without case. The panel being updated is excluded by Id, so sending its own MAC again
        /// passes. Values that are not strings skip the check.
        /// </summary>
        private ValidationResult ValidateMacAddress(MainDatabaseContext db, HardwarePanel record, PropertyInfo property, object value)
        {
            if (value is string)
            {
                string macString = value.ToString().ToLower();

                if (db.Panels.Where(a => a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.PanelMacAddress.ToLower() == macString).Any())
                {
                    return new ValidationResult("The MacAddress specified is already in use by another panel", new string[] { "PanelMacAddress" });
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Same pattern for names, limited to the site the record holds when the check runs, as Add
        /// does. Values that are not strings pass unchecked.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, HardwarePanel record, PropertyInfo property, object value)
        {
            if (value is string)
            {
                string newName = value as string;

                newName = newName.ToLower();

                if (db.Panels.Where(a => a.SiteId == record.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use by another panel", new string[] { "Name" });
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Updates the inputs and outputs of one I/O panel from request lists matched by
        /// IndexOnPanel; items with no matching entry keep their values. Time zones and holiday
        /// groups must be live and in the panel's partition. Any failure returns before
        /// SaveChanges, so changes made earlier in the loops are discarded with the context.
        /// </summary>
        [ServiceMethodDescription("Update IO Panel IO Configuration")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        public object Put(UpdateIO request)
        {
            var session = this.AdminSession;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                IOPanel dbo = Db.Sites
                    .FilterByPartitionAccess(session, Permissions.Manage_Panels)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .OfType<IOPanel>()
                    .FilterSoftDeleted().IncludeProperties("InputConfigurationItems", "RelayConfigurationItems", "PanelModel")
                    .FirstOrDefault(a => a.Id == request.PanelId);

                if (dbo == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No IO Panel Found"));
                }

                foreach (IOInputConfiguration existingInput in dbo.InputConfigurationItems.OfType<IOInputConfiguration>())
                {
                    // When the request holds several entries with the same IndexOnPanel, the first
                    // one is used.
                    IOInputConfiguration newInputConfig = request.Inputs.Where(a => a.IndexOnPanel == existingInput.IndexOnPanel).FirstOrDefault();
                    if (newInputConfig != null)
                    {
                        // An input that is currently a door contact may not change its usage while
                        // an unmanaged door refers to it. Keeping the same usage is allowed.
                        if (existingInput.InputUsageVal == (int)IOInputUsageOld.Door_Contact && existingInput.InputUsageVal != newInputConfig.InputUsageVal)
                        {
                            UnmanagedDoor door = Db.UnmanagedDoors.FirstOrDefault(e => e.InputId == existingInput.Id);
                            if (door != null)
                            {
                                return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Door Contact In Use By {0}.", door.Name), new string[] { "InputUsageVal" }));
                            }
                        }

                        existingInput.InputActionCodeVal = newInputConfig.InputActionCodeVal;
                        existingInput.ReportEnd = newInputConfig.ReportEnd;
                        existingInput.ReportStart = newInputConfig.ReportStart;
                        existingInput.Delay = newInputConfig.Delay;
                        existingInput.DetectionTime = newInputConfig.DetectionTime;
                        existingInput.Duration = newInputConfig.Duration;
                        existingInput.TargetedOutputs = newInputConfig.TargetedOutputs;
                        existingInput.InputUsageVal = newInputConfig.InputUsageVal;
                        existingInput.IsInverted = newInputConfig.IsInverted;
                        existingInput.IsSupervised = newInputConfig.IsSupervised;
                        // A null name falls back to 'Input ' plus the zero-based index, so index 3
                        // becomes 'Input 3'.
                        existingInput.Name = newInputConfig.Name ?? ("Input " + existingInput.IndexOnPanel);
                        existingInput.UnconditionalPulse = newInputConfig.UnconditionalPulse;

                        // The log call comes after the scalar fields are copied, so the changes it
                        // records include them.
                        AdminLogFactory.PanelInputConfigurationActivity(Db, ActivityType.Modify, session, existingInput, this.FindChanges<PanelInputConfiguration, int>(Db, existingInput.Id, a => a.Entity.Id));

                        // A positive id that differs from the current one must resolve to a live
                        // input time zone in the panel's partition. The current id is kept without
                        // a lookup, and null or a value of 0 or less clears the time zone.
                        if (newInputConfig.TimeZoneId.HasValue == true && newInputConfig.TimeZoneId > 0 )
                        {
                            if (newInputConfig.TimeZoneId != existingInput.TimeZoneId)
                            {
                                InputTimeZone timeZone = Db.InputTimeZones.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().Where(a => a.PartitionId == dbo.PartitionId && a.Id == newInputConfig.TimeZoneId).FirstOrDefault();

                                if (timeZone == null)
                                {
                                    return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Input TimeZone for Input {0} Not Found", newInputConfig.Name), new string[] { "TimeZoneId" }));
                                }

                                existingInput.TimeZone = timeZone;
                            }
                        }
                        else
                        {
                            existingInput.TimeZoneId = null;
                        }

                        // Holiday groups follow the same rule and are looked up in
                        // HolidayDeviceGroups.
                        if (newInputConfig.HolidayGroupId.HasValue == true && newInputConfig.HolidayGroupId > 0)
                        {
                            if (newInputConfig.HolidayGroupId != existingInput.HolidayGroupId)
                            {
                                HolidayIOGroup device = Db.HolidayDeviceGroups.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().Where(a => a.PartitionId == dbo.PartitionId && a.Id == newInputConfig.HolidayGroupId).FirstOrDefault();

                                if (device == null)
                                {
                                    return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Input Holiday Group for Input {0} Not Found", newInputConfig.Name), new string[] { "HolidayGroupId" }));
                                }

                                existingInput.HolidayGroup = device;
                            }
                        }
                        else
                        {
                            existingInput.HolidayGroupId = null;
                        }
                    }
                }

                foreach (IORelayConfiguration existingRelay in dbo.RelayConfigurationItems.OfType<IORelayConfiguration>())
                {
                    // Outputs are matched by IndexOnPanel in the same way, and a null name becomes
                    // 'Output ' plus the zero-based index.
                    IORelayConfiguration newRelayConfig = request.Relays.Where(a => a.IndexOnPanel == existingRelay.IndexOnPanel).FirstOrDefault();
                    if (newRelayConfig != null)
                    {
                        existingRelay.Protected = newRelayConfig.Protected;
                        existingRelay.ResetValue = newRelayConfig.ResetValue;
                        existingRelay.IsNormallyClosed = newRelayConfig.IsNormallyClosed;
                        existingRelay.DoNotReportEvents = newRelayConfig.DoNotReportEvents;
                        existingRelay.Target = newRelayConfig.Target;
                        existingRelay.RelayUsageVal = newRelayConfig.RelayUsageVal;
                        existingRelay.Name = newRelayConfig.Name ?? ("Output " + existingRelay.IndexOnPanel);

                        AdminLogFactory.PanelRelayConfigurationActivity(Db, ActivityType.Modify, session, existingRelay, this.FindChanges<PanelRelayConfiguration, int>(Db, existingRelay.Id, a => a.Entity.Id));

                        // Output time zones follow the input rule: a changed positive id must be a
                        // live zone in the panel's partition, and null or a value of 0 or less
                        // clears it.
                        if (newRelayConfig.TimeZoneId.HasValue == true && newRelayConfig.TimeZoneId > 0)
                        {
                            if (newRelayConfig.TimeZoneId != existingRelay.TimeZoneId)
                            {
                                OutputTimeZone timeZone = Db.OutputTimeZones.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().Where(a => a.PartitionId == dbo.PartitionId && a.Id == newRelayConfig.TimeZoneId).FirstOrDefault();

                                if (timeZone == null)
                                {
                                    return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Output TimeZone for Output {0} Not Found", newRelayConfig.Name), new string[] { "TimeZoneId" }));
                                }

                                existingRelay.TimeZone = timeZone;
                            }
                        }
                        else
                        {
                            existingRelay.TimeZoneId = null;
                        }

                        // Output holiday groups use the same lookup and clearing rule as input
                        // holiday groups.
                        if (newRelayConfig.HolidayGroupId.HasValue == true && newRelayConfig.HolidayGroupId > 0)
                        {
                            if (newRelayConfig.HolidayGroupId != existingRelay.HolidayGroupId)
                            {
                                HolidayIOGroup device = Db.HolidayDeviceGroups.FilterByPartitionAccess(session, Permissions.Manage_Panels).FilterSoftDeleted().Where(a => a.PartitionId == dbo.PartitionId && a.Id == newRelayConfig.HolidayGroupId).FirstOrDefault();

                                if (device == null)
                                {
                                    return this.ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Output Holiday Group for Output {0} Not Found", newRelayConfig.Name), new string[] { "HolidayGroupId" }));
                                }

                                existingRelay.HolidayGroup = device;
                            }
                        }
                        else
                        {
                            existingRelay.HolidayGroupId = null;
                        }
                    }
                }
                // Validate decides whether any of the changes are saved; when it fails, null is
                // returned.
                if (this.Validate(dbo))
                {
                    int changes = Db.SaveChanges();

                    return new GenericUpdateResponse { Changes = changes, Id = request.PanelId };
                }

                return null;
            }
        }

        /// <summary>
        /// Updates the inputs and relays of one door panel, matched by IndexOnPanel. Inputs at
        /// index 0 and items whose default usage is Not_exist are never changed, even when the
        /// request contains them. After the update, the three listed models must still have at
        /// least one relay used as a door strike.
        /// </summary>
        [ServiceMethodDescription("Update Door Panel IO Configuration")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        public object Put(UpdateDoorIO request)
        {

            var session = this.AdminSession;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                DoorPanel dbo = Db.Sites
                    .FilterByPartitionAccess(session, Permissions.Manage_Panels)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .OfType<DoorPanel>()
                    .FilterSoftDeleted().IncludeProperties("InputConfigurationItems", "RelayConfigurationItems", "PanelModel")

                    .FirstOrDefault(a => a.Id == request.PanelId);

                if (dbo == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Door Panel Found"));
                }

                foreach (ODMInputConfiguration existingInput in dbo.InputConfigurationItems.OfType<ODMInputConfiguration>().Where(a => a.IndexOnPanel > 0 && a.DefaultInputUsage != IOInputUsageOld.Not_exist))
                {
                    ODMInputConfiguration newInputConfig = request.Inputs.Where(a => a.IndexOnPanel == existingInput.IndexOnPanel).FirstOrDefault();
                    if (newInputConfig != null)
                    {
                        existingInput.DoNotReportEvents = newInputConfig.DoNotReportEvents;
                        existingInput.DoorIndex = newInputConfig.DoorIndex;
                        existingInput.InputActionCodeVal = newInputConfig.InputActionCodeVal;
                        existingInput.InputTarget = newInputConfig.InputTarget;
                        existingInput.InputUsageVal = newInputConfig.InputUsageVal;
                        existingInput.IsInverted = newInputConfig.IsInverted;
                        existingInput.IsSupervised = newInputConfig.IsSupervised;
                        // A null input name becomes 'Input ' plus the index, so index 2 becomes
                        // 'Input 2'.
                        existingInput.Name = newInputConfig.Name ?? ("Input " + existingInput.IndexOnPanel);

                        AdminLogFactory.PanelInputConfigurationActivity(Db, ActivityType.Modify, session, existingInput, this.FindChanges<PanelInputConfiguration, int>(Db, existingInput.Id, a => a.Entity.Id));
                    }
                }

                foreach (ODMRelayConfiguration existingRelay in dbo.RelayConfigurationItems.OfType<ODMRelayConfiguration>().Where(a => a.DefaultRelayUsage != IORelayUsageOld.Not_exist))
                {
                    ODMRelayConfiguration newRelayConfig = request.Relays.Where(a => a.IndexOnPanel == existingRelay.IndexOnPanel).FirstOrDefault();
                    if (newRelayConfig != null)
                    {
                        existingRelay.DoNotReportEvents = newRelayConfig.DoNotReportEvents;
                        existingRelay.DoorIndex = newRelayConfig.DoorIndex;
                        existingRelay.IsNormallyClosed = newRelayConfig.IsNormallyClosed;
                        existingRelay.RelayUsageVal = newRelayConfig.RelayUsageVal;
                        // Relay names use the index plus one, so relay index 0 becomes 'Relay 1'.
                        existingRelay.Name = newRelayConfig.Name ?? ("Relay " + (existingRelay.IndexOnPanel + 1));
                        existingRelay.GlobalExternalBuzzer = newRelayConfig.GlobalExternalBuzzer;
                        existingRelay.GlobalExternalBuzzerDisableHeldOpen = newRelayConfig.GlobalExternalBuzzerDisableHeldOpen;

                        AdminLogFactory.PanelRelayConfigurationActivity(Db, ActivityType.Modify, session, existingRelay, this.FindChanges<PanelRelayConfiguration, int>(Db, existingRelay.Id, a => a.Entity.Id));
                    }
                }

                // The check reads the in-memory relays after the updates. For these models, a
                // request that turns the last door strike into another usage is refused, and
                // nothing is saved.
                if (new[] { "VAX-1D", "VAX-1D-REX", "VAX-2D" }.Contains(dbo.PanelModel.Name))
                {
                    if (!(dbo.RelayConfigurationItems.OfType<ODMRelayConfiguration>().Where(e => e.RelayUsage == IORelayUsageOld.Door_Strike).Any()))
                    {
                        return this.ReturnValidationError(Request, Response, request, new ValidationResult("Atleast one door strike must be configured on a door panel"));
                    }
                }
                if (this.Validate(dbo))
                {
                    int changes = Db.SaveChanges();

                    return new GenericUpdateResponse { Changes = changes, Id = request.PanelId };
                }

                return null;
            }
        }

        /// <summary>
        /// Soft-deletes a panel together with its doors or elevators and its readers, and removes
        /// their map objects. It then logs and saves, and afterwards tries to clean up tenant
        /// configuration, byte tables, caches, live connections and pending changes.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        public object Delete(DeletePanel request)
        {
            var session = this.AdminSession;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                HardwarePanel dbo = Db.Sites
                    .FilterByPartitionAccess(session, Permissions.Manage_Panels)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.Id).FirstOrDefault();

                if (dbo == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Panel Found"));
                }

                if (dbo is DoorPanel)
                {
                    DoorPanel doorPanel = dbo as DoorPanel;
                    // Doors and readers are loaded explicitly so that the loops below reach every
                    // one of them.
                    Db.Entry(doorPanel).Collection(p => p.Doors).Load();
                    Db.Entry(doorPanel).Collection(p => p.Readers).Load();
                    foreach (DoorBase door in doorPanel.Doors)
                    {
                        door.DoSoftDelete();
                        // ExecuteSqlCommand runs at once, outside SaveChanges, so map object rows
                        // are removed before the soft deletes are saved.
                        Db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE DoorId = @p0", door.Id);
                    }
                    foreach (Reader reader in doorPanel.Readers)
                    {
                        reader.DoSoftDelete();
                    }
                }
                else if (dbo is ElevatorPanel)
                {
                    ElevatorPanel elevatorPanel = dbo as ElevatorPanel;
                    Db.Entry(elevatorPanel).Collection(p => p.Elevators).Load();
                    Db.Entry(elevatorPanel).Collection(p => p.Readers).Load();
                    foreach (Elevator elevator in elevatorPanel.Elevators)
                    {
                        // Floors are loaded before the elevator is soft-deleted so that their map
                        // objects can be removed by floor id.
                        Db.Entry(elevator).Collection(p => p.Floors).Load();
                        elevator.DoSoftDelete();
                        foreach (var floor in elevator.Floors)
                        {
                            Db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE FloorId = @p0", floor.Id);
                        }
                    }
                    foreach (Reader reader in elevatorPanel.Readers)
                    {
                        reader.DoSoftDelete();
                    }
                }

                // Inputs and relays are loaded for every kind of panel. Their map objects are
                // removed by output and input id, while the configuration items themselves stay.
                Db.Entry(dbo).Collection(p => p.InputConfigurationItems).Load();
                Db.Entry(dbo).Collection(p => p.RelayConfigurationItems).Load();
                foreach (PanelRelayConfiguration relay in dbo.RelayConfigurationItems)
                {
                    Db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE OutputId = @p0", relay.Id);
                }
                foreach (PanelInputConfiguration input in dbo.InputConfigurationItems)
                {
                    Db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE InputId = @p0", input.Id);
                }

                // The panel is soft-deleted after its children. Its log entry and all the soft
                // deletes are written by the one SaveChanges that follows.
                dbo.DoSoftDelete();

                AdminLogFactory.PanelActivity(Db, ActivityType.Delete, session, dbo);

                Db.SaveChanges();

                // Only sessions with a tenant id other than Guid.Empty touch the multi-tenant
                // configuration. The panel's MAC is removed from the tenant entry that lists it,
                // and the configuration is saved again.
                if (session.Tenant.Id != Guid.Empty)
                {
                    var multiTenantConfig = this.multiTenantConfigurationManager.LoadConfiguration();
                    MultiTenantConfigurationItem item = multiTenantConfig.GetTenantConfigByMAC(dbo.PanelMacAddress);
                    if (item != null)
                    {
                        item.PanelMACs.Remove(dbo.PanelMacAddress);
                        multiTenantConfigurationManager.SaveConfiguration(multiTenantConfig);
                    }
                    
                }

                // Clear Panel Data
                try
                {
                    // Each cleanup step has its own try with an empty catch, so a failing step
                    // neither stops the later ones nor changes the response.
                    byteTableManager.ClearTableData(session, (uint)dbo.Id);
                }
                catch { }

                // Clear Panel Data Cache
                try
                {
                    // Cache entries exist under both the id and the MAC key, so both are evicted.
                    this.panelDataManager.ClearCacheEntry("Comm::Panel::" + dbo.Id);
                    this.panelDataManager.ClearCacheEntry("Comm::Panel::" + dbo.PanelMacAddress);
                }
                catch { }

                // Clear Sockets
                try
                {
                    this.webLink.DisconnectPanel(session, dbo.PanelMacAddress);
                }
                catch { }

                // Clear Changes if no other panels in this partition
                try
                {
                    // This query runs after SaveChanges and without tracking, so the panel just
                    // deleted is already excluded. Pending changes are cleared only when the
                    // partition has no live panel left.
                    if (!Db.Panels.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == dbo.PartitionId).Any())
                    {

                        this.panelChangeTracker.ClearChanges(session, dbo.CustomerId, dbo.PartitionId);
                    }
                }
                catch { }


                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        /// Pages the panel model catalogue, optionally narrowed to one model id, sorted by name
        /// descending. No partition or customer filter applies to models.
        /// </summary>
        public object Get(QueryPanelModels request)
        {
            using (MainDatabaseContext Db = new MainDatabaseContext(this.AdminSession))
            {
                var q = Db.PanelModels as IQueryable<PanelModel>;

                if (request.ModelId.HasValue)
                {
                    // The id is copied into a local first so that the query expression captures a
                    // plain int.
                    int id = request.ModelId.Value;
                    q = q.Where(a => a.Id == id);
                }

                return this.DefaultPagedResponse(q, request, new OrderByDefinition(OrderByDirection.Desc, "Name"));
            }
        }

        /// <summary>
        /// Lists the reader indices an elevator can use on one panel: those not held by a live
        /// reader, plus the reader of the elevator being edited when ElevatorId is given. An
        /// ElevatorId that does not match a live elevator of the panel is refused.
        /// </summary>
        public object Get(GetElevatorConnectionInfo request)
        {
            IAdminSession session = this.AdminSession;

            var perm = request.Permission ?? Permissions.Manage_Panels;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                ElevatorPanel panel = Db.Sites
                    .FilterByPartitionAccess(session, perm)
                    .FilterSoftDeleted()
                    .SelectMany(f => f.Panels)
                    .FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
                    .IncludeProperties("PanelModel", "Elevators")
                    .Where(a => a.Id == request.PanelId)
                    .FirstOrDefault();


                if (panel == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Elevator Panel Found"));
                }

                // Without an ElevatorId the elevator stays null, and only free reader ports are
                // returned.
                Elevator elevator = request.ElevatorId == null ? null : panel.Elevators.Where(a => (a.Id == request.ElevatorId) && a.DeletedOn == null).FirstOrDefault();
                if (request.ElevatorId != null && elevator == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Elevator Unique Identifier Specified"));
                }

                int[] db = (panel.Readers.Cast<Reader>().Where(r => !r.DeletedOn.HasValue).Select(r => r.IndexOnPanel)).ToArray();
                var value = new List<int>();
                // Indices run from the highest supported one down to 0. Example: 4 readers
                // supported, live readers at 0 and 2, and an edited elevator whose reader is 2.
                // Index 3 is added, 2 is added as the elevator's own, 1 is added and 0 is skipped,
                // giving [3, 2, 1].
                for (int i = panel.PanelModel.NumOfReadersSupported - 1; i >= 0; i--)
                {
                    // Add reader if it is not used or if this reader is the elevator reader
                    if (!db.Contains(i) || (elevator != null && elevator.Reader != null && elevator.Reader.IndexOnPanel == i))
                    {
                        value.Add(i);
                    }
                }

                return new GetElevatorConnectionInfoResponse(panel.PanelModel, value);
            }
        }

        /// <summary>
        /// Lists the inputs of one I/O panel that are set up as door contacts and not used by any
        /// live unmanaged door, so a new unmanaged door can pick one. Access is checked with
        /// Manage_Doors.
        /// </summary>
        [ServiceMethodDescription("Query available unmanaged door contacts for a panel")]
        [ServiceReturnType(typeof(GetAvailableUnmanagedDoorInputsResponse))]
        public object Get(GetAvailableUnmanagedDoorInputs request)
        {
            IAdminSession session = this.AdminSession;
            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                int doorContactUsage = (int)IOInputUsageOld.Door_Contact;
                // Materialized as a list first so that the Contains below becomes a set test
                // inside the SQL query.
                var usedInputs = Db.UnmanagedDoors.FilterSoftDeleted().Where(a => a.ParentPanelId == request.PanelId).Select(a => a.InputId).ToList();
                List<PanelInputConfiguration> list = Db.Panels.OfType<IOPanel>()
                    .IncludeProperties("ParentPanel")
                    .BindCustomer(session.CustomerId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Doors)
                    .SelectMany(a => a.InputConfigurationItems)
                    .Where(a => a.InputUsageVal == doorContactUsage && !usedInputs.Contains(a.Id) && a.ParentPanelId == request.PanelId)
                    .ToList();

                var results = new List<AvailableUnmanagedDoorContacts>();
                foreach (PanelInputConfiguration input in list)
                {
                    // ParentPanel is included in the query so that each result can carry the panel
                    // name.
                    results.Add(new AvailableUnmanagedDoorContacts() { InputId = input.Id, InputName = input.Name, PanelId = input.ParentPanelId, PanelName = input.ParentPanel.Name });
                }

                return new GetAvailableUnmanagedDoorInputsResponse() { Results = results };
            }

        }

        /// <summary>
        /// Reports which strike outputs and reader ports are free on a door panel for creating or
        /// editing a door. When DoorId is given, that door's own readers count as available to it,
        /// and an unknown DoorId is refused.
        /// </summary>
        public object Get(GetDoorConnectionInfo request)
        {
            // For these model names the reader lists stay empty, and at most one free door index
            // is offered as the strike.
            var outputOnlyPanels = new[] { "VAX-APERIO-2", "VAX-APERIO-4", "VAX-APERIO-8" };

            IAdminSession session = this.AdminSession;

            var perm = request.Permission ?? Permissions.Manage_Panels;

            using (MainDatabaseContext Db = new MainDatabaseContext(session))
            {
                DoorPanel panel = Db.Sites
                    .FilterByPartitionAccess(session, perm)
                    .FilterSoftDeleted()
                    .SelectMany(f => f.Panels)
                    .FilterSoftDeleted()
                    .OfType<DoorPanel>()
                    .IncludeProperties("PanelModel", "Readers", "Doors", "RelayConfigurationItems")
                    .Where(a => a.Id == request.PanelId)
                    .FirstOrDefault();


                if (panel == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("No Door Panel Found"));
                }

                var readers = new List<int>();
                var outsideReaders = new List<int>();
                var freeStrikes = new List<int>();
                Door door = request.DoorId == null ? null : panel.Doors.OfType<Door>().Where(a => (a.Id == request.DoorId) && a.DeletedOn == null).FirstOrDefault();
                if (request.DoorId != null && door == null)
                {
                    return this.ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Door Unique Identifier Specified"));
                }

                if (outputOnlyPanels.Contains(panel.PanelModel.Name))
                {
                    int[] usedDoorPorts = (panel.Doors.Cast<Door>().Where(d => !d.DeletedOn.HasValue).Select(d => d.IndexOnPanel)).ToArray(); // used to detect if a certain door reader uses a specific door port
                    var values = new List<int>();
                    for (int i = 0; i < panel.PanelModel.NumOfDoorsSupported; i++)
                    {
                        values.Add(i);
                    }
                    // Example: 4 doors supported and live doors at 0 and 1 give freeStrikes [2].
                    // When every index is used, the list is empty.
                    freeStrikes = values.Where(a => !usedDoorPorts.Contains(a)).Take(1).ToList();
                    readers = new List<int>();
                    outsideReaders = new List<int>();
                }
                else
                {
                    int[] usedDoorPorts = (panel.Doors.Cast<Door>().Where(d => !d.DeletedOn.HasValue).Select(d => d.IndexOnPanel)).ToArray(); // used to detect if a certain door reader uses a specific door port
                    int[] usedReaderPorts = (panel.Readers.Cast<Reader>().Where(r => !r.DeletedOn.HasValue).Select(r => r.IndexOnPanel)).ToArray();
                    int strikeCode = (int)IORelayUsageOld.Door_Strike;
                    // A relay counts as a free strike when its usage is door strike, its DoorIndex
                    // is below 15 and no live door uses that index. The DoorIndex is what the list
                    // returns.
                    freeStrikes = panel.RelayConfigurationItems.Where(a => a.RelayUsageVal == strikeCode && a.DoorIndex < 15 && !usedDoorPorts.Contains(a.DoorIndex)).Select(a => a.DoorIndex).ToList();

                    // Free ports go into both lists, and a used port is kept only in the list for
                    // the role it plays on the edited door. Example: 4 readers, ports 1 and 3
                    // used, and an edited door with its inside reader on 1 and no outside reader.
                    // This gives readers [2, 1, 0] and outsideReaders [2, 0].
                    for (int i = panel.PanelModel.NumOfReadersSupported - 1; i >= 0; i--)
                    {
                        if (!usedReaderPorts.Contains(i))
                        {
                            readers.Add(i);
                            outsideReaders.Add(i);
                        }
                        else if (door != null && door.InsideReader != null && i == door.InsideReader.IndexOnPanel)
                        {
                            readers.Add(i);
                        }
                        else if (door != null && door.OutsideReader != null && i == door.OutsideReader.IndexOnPanel)
                        {
                            outsideReaders.Add(i);
                        }
                    }
                    // Reversing turns the descending loop output into ascending order, so the
                    // example gives [0, 1, 2] and [0, 2].
                    readers.Reverse();
                    outsideReaders.Reverse();
                }

                return new GetDoorConnectionInfoResponse(panel.PanelModel, freeStrikes, readers, outsideReaders);
            }
        }

        /// <summary>
        /// Pages the unknown panels the tracker returns for this session, most recent
        /// FirstConnection first. Sorting and paging run in memory over the tracker's list.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        public object Get(QueryUnknownPanels request)
        {
            IAdminSession session = this.AdminSession;

            IQueryable<UnknownPanel> q = this.unknownPanelTracker.GetPanels(session).AsQueryable();

            return this.DefaultPagedResponse(q, request, new OrderByDefinition(OrderByDirection.Desc, "FirstConnection"));
        }

        /// <summary>
        /// Removes an unknown panel by MAC only after confirming it is among those the tracker
        /// returns for this session. The MAC must match exactly, including case.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panels)]
        public object Delete(DeleteUnknownPanel request)
        {
            IAdminSession session = this.AdminSession;

            UnknownPanel unknownPanel = this.unknownPanelTracker.GetPanels(session).FirstOrDefault(e => e.MacAddress == request.MacAddress);
            if (unknownPanel == null)
            {
                return this.ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Panel Mac Address specified"));
            }
            this.unknownPanelTracker.Remove(request.MacAddress);

            return new GenericDeleteResponse();
        }
    }
}
