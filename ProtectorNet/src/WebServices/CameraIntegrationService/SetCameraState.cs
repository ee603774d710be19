/*
 * POST to /api/Cameras/{Id} sets whether a camera is enabled; it shares its path with the GET
 * FindCamera and differs only by verb.
 */
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.CameraIntegration;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Route("/api/Cameras/{Id}", "POST")]
    public class SetCameraState
    {
        [Description("Unique Id of camera")]
        public int Id { get; set; }

        [Description("Set if the camera is enabled in the system")]
        public bool Enabled { get; set; }
    }

    public class SetCameraStateResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

}
