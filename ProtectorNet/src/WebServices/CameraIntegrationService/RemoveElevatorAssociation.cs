/*
 * Request and response pairs that add camera links to doors or elevators, remove them, and set
 * their camera preset. Each request extends GenericFindRequest and declares only the door or
 * elevator id plus the association options, while the camera id travels in the {Id} path segment.
 * Responses echo the door or elevator id, and the preset where one is set.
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
    [Route("/api/Elevators/{ElevatorId}/Cameras/{Id}", "DELETE")]
    public class RemoveElevatorAssociation : GenericFindRequest
    {
        public int ElevatorId { get; set; }
    }

    public class RemoveElevatorAssociationResponse : GenericDeleteResponse
    {
        public int ElevatorId { get; set; }
    }

    [Route("/api/Doors/{DoorId}/Cameras/{Id}", "DELETE")]
    public class RemoveDoorAssociation : GenericFindRequest
    {
        public int DoorId { get; set; }
    }

    public class RemoveDoorAssociationResponse : GenericDeleteResponse
    {
        public int DoorId { get; set; }
    }

    /// <summary>
    /// Uses the same HTTP verb as UpdateDoorAssociationPreset, and the extra /Preset/{CameraPreset}
    /// segments keep the two routes apart. Here CameraPreset and IsPrimary come from the body or
    /// query, and IsPrimary is false if omitted.
    /// </summary>
    [Route("/api/Doors/{DoorId}/Cameras/{Id}", "POST")]
    public class AddDoorAssociation : GenericFindRequest
    {
        public int DoorId { get; set; }
        public bool IsPrimary { get; set; }
        public string CameraPreset { get; set; }
    }

    /// <summary>
    /// Declares its own ResponseStatus, so errors can be reported on this response.
    /// </summary>
    public class AddDoorAssociationResponse : GenericAddResponse
    {
        public int DoorId { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// CameraPreset is bound from the path here, not from the body.
    /// </summary>
    [Route("/api/Elevators/{ElevatorId}/Cameras/{Id}/Preset/{CameraPreset}", "POST")]
    public class UpdateElevatorAssociationPreset : GenericFindRequest
    {
        public int ElevatorId { get; set; }
        public string CameraPreset { get; set; }
    }

    public class UpdateElevatorAssociationPresetResponse : GenericAddResponse
    {
        public int ElevatorId { get; set; }
        public string CameraPreset { get; set; }
    }

    [Route("/api/Doors/{DoorId}/Cameras/{Id}/Preset/{CameraPreset}", "POST")]
    public class UpdateDoorAssociationPreset : GenericFindRequest
    {
        public int DoorId { get; set; }
        public string CameraPreset { get; set; }
    }

    public class UpdateDoorAssociationPresetResponse : GenericAddResponse
    {
        public int DoorId { get; set; }
        public string CameraPreset { get; set; }
    }

    [Route("/api/Elevators/{ElevatorId}/Cameras/{Id}", "POST")]
    public class AddElevatorAssociation : GenericFindRequest
    {
        public int ElevatorId { get; set; }
        public bool IsPrimary { get; set; }
        public string CameraPreset { get; set; }
    }

    public class AddElevatorAssociationResponse : GenericAddResponse
    {
        public int ElevatorId { get; set; }
    }
}
