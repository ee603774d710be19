/*
 * Serves paged lists of panel inputs and relay outputs as flat rows that carry the parent panel's
 * name and MAC address. Both queries walk the sites the session may access under the resolved
 * permission and drop soft-deleted sites and panels. They keep only items whose usage value
 * matches the panel's firmware device type. Then they apply the optional filter and partition and
 * site narrowing before projecting and paging by Name.
 */
using System.Linq;
using System.Data;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.Data.Entity;
using System.Xml.Serialization;

namespace ProtectorNet.WebServices.IOService
{
    /// <summary>
    /// Requires an authenticated session. Both methods only read and never save.
    /// </summary>
    [Authenticate, ServiceDescription("IO Service", "Query Inputs and Outputs")]
    public class IOService : HCServiceBase
    {
        [ServiceMethodDescription("Query inputs")]
        [ServiceReturnType(typeof(GenericPagedResponse<QueryInputResult>))]
        public object Get(QueryInputs request)
        {
            IAdminSession session = this.AdminSession;
            // With no permission in the route, Manage_Panels is required.
            var requiredPermissions = request.Permission ?? Permissions.Manage_Panels;
            
            using (var db = new MainDatabaseContext(session))
            {
                // Inputs on IO64 panels must have usage 16; inputs on other panels must have usage
                // 5.
                int inputFilter = 16;
                int inputFilterODM = 5;
                // The inner predicate reads as (IO64 and usage 16) or (not IO64 and usage 5 and
                // OnlyIOPanel not true). So OnlyIOPanel = true keeps only IO64 inputs, while null
                // or false keeps both kinds.
                var query = db.Sites
                            .FilterByPartitionAccess(session, requiredPermissions)
                            .FilterSoftDeleted()
                            .SelectMany(a => a.Panels)
                            .FilterSoftDeleted()
                            .SelectMany(a => a.InputConfigurationItems.Where(c => c.ParentPanel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 && c.InputUsageVal == inputFilter || c.ParentPanel.PanelModel.FirmwareDeviceType != FirmwareVersion.FirmwareDeviceType.IO64 && c.InputUsageVal == inputFilterODM && (!request.OnlyIOPanel.HasValue || (request.OnlyIOPanel.HasValue && request.OnlyIOPanel.Value == false))))
                            .OptionalFilter(request.Filter);

                // Partition and site narrowing test the parent panel, not the site the query
                // started from.
                if (request.PartitionId.HasValue)
                {
                    query = query.Where(e => e.ParentPanel.PartitionId == request.PartitionId);
                }

                if (request.SiteId.HasValue)
                {
                    query = query.Where(e => e.ParentPanel.SiteId == request.SiteId);
                }

                // The projection is part of the query, so only these columns are read, including
                // the parent panel's name and MAC.
                var projectedQuery = query.Select(e => new QueryInputResult
                {
                    Id = e.Id,
                    InputUsageVal = e.InputUsageVal,
                    IsSupervised = e.IsSupervised,
                    IsInverted = e.IsInverted,
                    DoNotReportEvents = e.DoNotReportEvents,
                    IndexOnPanel = e.IndexOnPanel,
                    Name = e.Name,
                    ParentPanelId = e.ParentPanelId,
                    CustomerId = e.CustomerId,
                    ParentName = e.ParentPanel.Name,        
                    ParentPanelMac = e.ParentPanel.PanelMacAddress 
                });

                // The default order is ascending Name; DefaultPagedResponse pages the projected
                // rows.
                return this.DefaultPagedResponse(projectedQuery, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [ServiceMethodDescription("Query inputs")]
        [ServiceReturnType(typeof(GenericPagedResponse<QueryOutputResult>))]
        public object Get(QueryOutputs request)
        {
            IAdminSession session = this.AdminSession;
            // With no permission in the route, Manage_Panels is required.
            var requiredPermissions = request.Permission ?? Permissions.Manage_Panels;
            
            using (var db = new MainDatabaseContext(session))
            {
                // Relays on IO64 panels must have usage 16 and others usage 5. Unlike inputs,
                // there is no OnlyIOPanel switch.
                int relayFilterOld = 5;
                int relayFilter = 16;
                // The conditional picks the usage value per panel. A relay with usage 5 on an IO64
                // panel is excluded, and so is one with usage 16 on any other panel.
                var query = db.Sites
                            .FilterByPartitionAccess(session, requiredPermissions)
                            .FilterSoftDeleted()
                            .SelectMany(a => a.Panels)
                            .FilterSoftDeleted()
                            .SelectMany(a => a.RelayConfigurationItems.Where(c => c.ParentPanel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64? c.RelayUsageVal == relayFilter : c.RelayUsageVal == relayFilterOld))
                            .OptionalFilter(request.Filter);

                // Same optional partition and site narrowing as for inputs, again on the parent
                // panel.
                if (request.PartitionId.HasValue)
                {
                    query = query.Where(e => e.ParentPanel.PartitionId == request.PartitionId);
                }

                if (request.SiteId.HasValue)
                {
                    query = query.Where(e => e.ParentPanel.SiteId == request.SiteId);
                }

                // Output rows add door index, default usage and the global external buzzer flags
                // to the common fields.
                var projectedQuery = query.Select(e => new QueryOutputResult
                {
                    Id = e.Id,
                    DefaultRelayUsageVal = e.DefaultRelayUsageVal,
                    RelayUsageVal = e.RelayUsageVal,
                    IsNormallyClosed = e.IsNormallyClosed,
                    IndexOnPanel = e.IndexOnPanel,
                    DoorIndex = e.DoorIndex,
                    Name = e.Name,
                    DoNotReportEvents = e.DoNotReportEvents,
                    GlobalExternalBuzzer = e.GlobalExternalBuzzer,
                    GlobalExternalBuzzerDisableHeldOpen = e.GlobalExternalBuzzerDisableHeldOpen,
                    ParentPanelId = e.ParentPanelId,
                    CustomerId = e.CustomerId,
                    ParentName = e.ParentPanel.Name,        
                    ParentPanelMac = e.ParentPanel.PanelMacAddress 
                });

                return this.DefaultPagedResponse(projectedQuery, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }
    }
}
