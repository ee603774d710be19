/*
 * DELETE request on an integrator's Cameras path. ServiceStack binds the {IntegratorId} segment to
 * IntegratorId, and any other fields come from GenericFindRequest.
 */
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.CameraIntegration;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Route("/api/CameraIntegrators/{IntegratorId}/Cameras", "DELETE")]
    public class DeleteCamera : GenericFindRequest { 
        public int IntegratorId { get; set; }
    }
}
