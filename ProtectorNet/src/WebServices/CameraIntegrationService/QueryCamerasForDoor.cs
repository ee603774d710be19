/*
 * Paged query returning CameraAssociationViewModel rows for the door in {Id}, under the
 * Manage_Cameras_And_Integration permission. It sets no PerPage, so the page size stays at
 * whatever the base sets.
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
    [Route("/api/Doors/{Id}/Cameras", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class QueryCamerasForDoor : PermissionBasedGenericPagedRequest<CameraAssociationViewModel>
    {
        [Required]
        public int Id { get; set; }
        public QueryCamerasForDoor() : base(Permissions.Manage_Cameras_And_Integration) { }
    }
}
