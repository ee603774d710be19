/*
 * GET request for a single integrator at /api/CameraIntegrators/{Id}. The class adds no members to
 * GenericFindRequest and carries only its route and filter attributes.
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
    [Route("/api/CameraIntegrators/{Id}", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class FindCameraIntegrator : GenericFindRequest{}
}
