/*
 * Paged camera query for one integrator, set up like QueryAllCamerasByIntegrator but on the route
 * without /All.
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
    [Route("/api/CameraIntegrators/{Id}/Cameras", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class QueryCamerasByIntegrator : PermissionBasedGenericPagedRequest<Camera>
    {
        public int Id { get; set; }
        /// <summary>
        /// The constructor body runs after the base one, so pages default to 500 cameras.
        /// </summary>
        public QueryCamerasByIntegrator() : base(Permissions.Manage_Cameras_And_Integration) { PerPage = 500; }
    }
}
