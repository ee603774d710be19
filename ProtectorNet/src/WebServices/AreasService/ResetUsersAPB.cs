/*
 * POST request that resets one user's APB state, either at all sites or at a single site.
 */
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;


namespace ProtectorNet.WebServices.AreasService
{
    /// <summary>
    /// With the shorter route SiteId stays null, which is how an unscoped reset is told apart from
    /// a site-scoped one.
    /// </summary>
    [Route("/api/Users/{UserId}/ResetAPB", "POST")]
    [Route("/api/Users/{UserId}/ResetAPB/{SiteId}", "POST")]
    public class ResetUsersAPB
    {
        public int UserId { get; set; }
        public int? SiteId { get; set; }
    }

    public class ResetUsersAPBResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
