/*
 * GET request for one area by id, scoped to a required SiteId from the route.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AreasService
{
    [Route("/api/Sites/{SiteId}/Areas/{Id}", "GET")]
    public class FindArea : GenericFindRequest
    {
        [Required]
        public int? SiteId { get; set; }
    }
}
