/*
 * Defines the input query request and the flat row type that IOService.Get returns for each
 * matching input.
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
    [Route("/api/Inputs", "GET")]
    [Route("/api/Inputs/ByPrivilege/{Permission}", "GET")]
    public class QueryInputs : PermissionBasedGenericPagedRequest<QueryInputResult>
    {
        /// <summary>
        /// Optional narrowing by the parent panel's partition or site; null leaves the result
        /// unrestricted on that axis.
        /// </summary>
        public int? PartitionId { get; set; }
        public int? SiteId { get; set; }
        /// <summary>
        /// When true, inputs on non-IO64 panels are excluded; null and false behave alike.
        /// </summary>
        public bool? OnlyIOPanel { get; set; }

        /// <summary>
        /// Passes Manage_Panels to the base constructor.
        /// </summary>
        public QueryInputs()
            : base(Permissions.Manage_Panels)
        { 
        }
    }

    /// <summary>
    /// One row per input; ParentName and ParentPanelMac come from the input's parent panel.
    /// </summary>
    public class QueryInputResult
    {
        public int Id { get; set; }

        public int InputUsageVal { get; set; }

        public bool IsSupervised { get; set; }

        public bool IsInverted { get; set; }

        public bool DoNotReportEvents { get; set; }

        public int IndexOnPanel { get; set; }

        public string Name { get; set; }

        public int ParentPanelId { get; set; }

        public string ParentPanelMac { get; set; }

        public string ParentName { get; set; }

        public int CustomerId { get; set; }
    }
}
#endregion
