/*
 * Paged integrator query filtered by type, with an optional partition, under the
 * Manage_Cameras_And_Integration permission.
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
    [Route("/api/CameraIntegrators/ByType/{IntegratorType}", "GET")]
    [Route("/api/Partitions/{PartitionId}/CameraIntegrators/{IntegratorType}", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class QueryCameraIntegratorsByType : PermissionBasedGenericPagedRequest<CameraIntegrator>
    {
        // Same as normal paged request, but with additional options for type.

        public QueryCameraIntegratorsByType() : base(Permissions.Manage_Cameras_And_Integration) { }
        /// <summary>
        /// Null on the ByType route, which has no {PartitionId} segment.
        /// </summary>
        public int? PartitionId { get; set; }
        /// <summary>
        /// Non-nullable because both routes include {IntegratorType}, which is converted from the
        /// path segment to the enum.
        /// </summary>
        public CameraIntegratorType IntegratorType { get; set; }
    }
}
