/*
 * One request type serves GET, PUT, POST and DELETE on an integrator's Proxy path. Id comes from
 * the route, while Url and an untyped Data payload come from the request.
 */
namespace ProtectorNet.WebServices.CameraIntegrationService
{
    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;
    using System.ComponentModel.DataAnnotations;

    [Route("/api/CameraIntegrators/{Id}/Proxy", "GET")]
    [Route("/api/CameraIntegrators/{Id}/Proxy", "PUT")]
    [Route("/api/CameraIntegrators/{Id}/Proxy", "POST")]
    [Route("/api/CameraIntegrators/{Id}/Proxy", "DELETE")]
    public class HttpsProxy
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public object Data { get; set; }
    }
}
