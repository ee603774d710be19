/*
 * PUT request for the integrator at /api/CameraIntegrators/{Id}. It adds nothing to
 * GenericUpdateRequest and carries only the route.
 */
using ProtectorNet.Db.Validators;
using ProtectorNet.Common.Data;
using ProtectorNet.CameraIntegration;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Route("/api/CameraIntegrators/{Id}", "PUT")]
    public class UpdateCameraIntegrator : GenericUpdateRequest
    {
    }
}
