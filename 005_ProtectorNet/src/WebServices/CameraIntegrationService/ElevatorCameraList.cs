using ProtectorNet.Common.Modeling;
using ProtectorNet.Db;
using ProtectorNet.Db.EntityTypes;
using ProtectorNet.Db.Validators;
using ProtectorNet.Db.Session;
using ProtectorNet.CameraIntegration;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.EntityTypes;
using ProtectorNet.Events.CorePipeManagement;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    /// <summary>
    /// Elevator counterpart of DoorCameraList, returning only cameras already linked to the
    /// elevator.
    /// </summary>
    [Route("/api/Elevators/{Id}/CamerasAssigned", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class ElevatorCameraList {
        [Required]
        public int Id { get; set; }
    }
}
