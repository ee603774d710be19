/*
 * DELETE request for one area, with the area id taken from the inherited request fields and a
 * required SiteId from the route.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AreasService
{
    [Route("/api/Sites/{SiteId}/Areas/{Id}", "DELETE")]
    public class DeleteArea : GenericDeleteRequest
    {
        [Required]
        public int? SiteId { get; set; }
    }
}
