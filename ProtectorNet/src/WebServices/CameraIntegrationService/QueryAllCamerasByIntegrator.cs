/*
 * Paged camera query for one integrator, gated on the Manage_Cameras_And_Integration permission,
 * with Id taken from the route.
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
    [Route("/api/CameraIntegrators/{Id}/Cameras/All", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class QueryAllCamerasByIntegrator : PermissionBasedGenericPagedRequest<Camera>
    {
        public int Id { get; set; }
        /// <summary>
        /// PerPage is assigned after the base constructor has run, so 500 replaces whatever page
        /// size the base sets.
        /// </summary>
        public QueryAllCamerasByIntegrator() : base(Permissions.Manage_Cameras_And_Integration) { PerPage = 500; }
    }

}
