/*
 * POST request that resets APB state for every user of one site. It is identified only by its
 * SiteId route value and answered with a ResponseStatus.
 */
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;


namespace ProtectorNet.WebServices.AreasService
{
    [Route("/api/Sites/{SiteId}/ResetAPB", "POST")]
    public class ResetSitesAPB
    {
        public int SiteId { get; set; }
    }

    public class ResetSitesAPBResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
