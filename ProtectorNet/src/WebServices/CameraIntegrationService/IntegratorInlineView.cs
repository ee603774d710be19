/*
 * GET request for an integrator's inline view, keyed by the {IntegratorId} path segment, which
 * ServiceStack binds to the IntegratorId property by name.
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
    [Route("/api/CameraIntegrators/{IntegratorId}/InlineView", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class IntegratorInlineView {
        [Required]
        public int IntegratorId { get; set; }
    }
}
