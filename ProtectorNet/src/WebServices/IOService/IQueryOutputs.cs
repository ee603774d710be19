/*
 * Defines the output query request and the flat row type that IOService.Get returns for each
 * matching relay.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

#region IO Service Messages

namespace ProtectorNet.WebServices.IOService
{
    /// <summary>
    /// The ByPrivilege route puts a caller-chosen permission in Permission; the plain route leaves
    /// it null and the service falls back to Manage_Panels.
    /// </summary>
    [Route("/api/Outputs", "GET")]
    [Route("/api/Outputs/ByPrivilege/{Permission}", "GET")]
    public class QueryOutputs : PermissionBasedGenericPagedRequest<QueryOutputResult>
    {
        /// <summary>
        /// Optional filters on the parent panel's partition and site; null applies no restriction.
        /// </summary>
        public int? PartitionId { get; set; }
        public int? SiteId { get; set; }

        /// <summary>
        /// Passes Manage_Panels to the base constructor. Unlike inputs, there is no OnlyIOPanel
        /// option.
        /// </summary>
        public QueryOutputs()
            : base(Permissions.Manage_Panels)
        {
        }
    }

    /// <summary>
    /// One row per relay configuration item. ParentName and ParentPanelMac are taken from its
    /// parent panel, and the rest from the relay itself.
    /// </summary>
    public class QueryOutputResult
    {
        public int Id { get; set; }

        public int DefaultRelayUsageVal { get; set; }

        /// <summary>
        /// RelayUsageVal is always 16 for IO64 panels and 5 for others, because the service filters
        /// on exactly these values.
        /// </summary>
        public int RelayUsageVal { get; set; }

        public bool IsNormallyClosed { get; set; }

        public int IndexOnPanel { get; set; }

        public int DoorIndex { get; set; }

        public string Name { get; set; }

        public bool DoNotReportEvents { get; set; }

        public bool GlobalExternalBuzzer { get; set; }

        public bool GlobalExternalBuzzerDisableHeldOpen { get; set; }

        public int ParentPanelId { get; set; }

        public string ParentPanelMac { get; set; }

        public int CustomerId { get; set; }

        public string ParentName { get; set; }
    }
}
#endregion
