/*
 * Paged query returning CameraAssociationViewModel rows for the elevator in {Id}, gated on
 * Manage_Cameras_And_Integration. Unlike the camera-by-integrator queries, it leaves PerPage at
 * the base default.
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
    [Route("/api/Elevators/{Id}/Cameras", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class QueryCamerasForElevator : PermissionBasedGenericPagedRequest<CameraAssociationViewModel>
    {
        [Required]
        public int Id { get; set; }
        public QueryCamerasForElevator() : base(Permissions.Manage_Cameras_And_Integration) { }
    }
}
