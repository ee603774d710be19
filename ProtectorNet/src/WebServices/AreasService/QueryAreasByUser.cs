/*
 * Paged listing of one user's area positions, built on Reporting_APB. It returns
 * APBUserPositionViewModel rows from the /api/Users/{UserId}/Areas route.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AreasService
{
    [Route("/api/Users/{UserId}/Areas", "GET")]
    public class QueryAreasByUser : PermissionBasedGenericPagedRequest<APBUserPositionViewModel>
    {
        [Required]
        public int UserId { get; set; }

        public QueryAreasByUser() : base(Permissions.Reporting_APB)  {}

    }

    public class QueryAreasByUserResponse : GenericPagedResponse<APBUserPosition>
    {
    }
}
