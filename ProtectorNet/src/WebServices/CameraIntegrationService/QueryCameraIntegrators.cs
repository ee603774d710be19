/*
 * Paged integrator query under the Manage_Cameras_And_Integration permission, reachable at two
 * routes.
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
    [Route("/api/CameraIntegrators", "GET")]
    [Route("/api/Partitions/{PartitionId}/CameraIntegrators", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class QueryCameraIntegrators : PermissionBasedGenericPagedRequest<CameraIntegrator>
    {
        //  Standard paged query with optional parameter for partition Id

        public QueryCameraIntegrators() : base(Permissions.Manage_Cameras_And_Integration) { }
        /// <summary>
        /// Null when the request arrives on /api/CameraIntegrators, since that route has no
        /// {PartitionId} segment; the partition route fills it from the path.
        /// </summary>
        public int? PartitionId { get; set; }

    }
}
