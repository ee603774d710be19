/*
 * Paged camera query for one partition, with Id taken from the route and the
 * Manage_Cameras_And_Integration permission passed to the base.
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
    [Route("/api/Partitions/{Id}/Cameras", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class QueryAllCamerasByPartition : PermissionBasedGenericPagedRequest<Camera>
    {
        public int Id { get; set; }
        /// <summary>
        /// The body runs after the base constructor, so 500 per page overrides the base default.
        /// </summary>
        public QueryAllCamerasByPartition() : base(Permissions.Manage_Cameras_And_Integration) { PerPage = 500; }
    }
}
