/*
 * DELETE request on /api/CameraIntegrators with no route parameters; it declares no members beyond
 * GenericFindRequest.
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
    [Route("/api/CameraIntegrators", "DELETE")]
    public class DeleteIntegrator : GenericFindRequest { }
}
