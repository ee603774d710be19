/*
 * Paged listing of users positioned in a set of areas, built on Reporting_APB, with an Expired
 * flag passed along as sent.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AreasService
{

    [Route("/api/Areas/Users", "GET")]
    public class QueryUsersByArea : PermissionBasedGenericPagedRequest<APBUserPositionViewModel>
    {
        /// <summary>
        /// Required only rejects null here: an empty list still passes validation.
        /// </summary>
        [Required]
        public List<int> AreaIds { get; set; }
        public bool Expired { get; set; }

        public QueryUsersByArea() : base(Permissions.Reporting_APB) { }

    }

    public class QueryUsersByAreaResponse : GenericPagedResponse<APBUserPosition>
    {
    }
}
