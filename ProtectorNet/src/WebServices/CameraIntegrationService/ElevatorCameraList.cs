/*
 * GET request for the cameras assigned to an elevator. Id binds from the {Id} path segment, and as
 * an int it always passes [Required].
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
    [Route("/api/Elevators/{Id}/CamerasAssigned", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class ElevatorCameraList {
        [Required]
        public int Id { get; set; }
    }
}
