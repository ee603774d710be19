/*
 * GET request for one camera linked to one door. DoorId and CameraId both come from the path, so a
 * request lacking either does not match this route.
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
    [Route("/api/Doors/{DoorId}/Cameras/{CameraId}", "GET")]
    public class FindDoorCamera { 
        [Required]
        public int DoorId { get; set; }
        [Required]
        public int CameraId { get; set; }
    }
}
