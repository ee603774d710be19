/*
 * Two GET requests for a single camera: FindCamera looks it up by numeric Id and
 * FindCameraByAddress by vendor address string, each filled from its one path segment.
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
    [Route("/api/Cameras/{Id}", "GET")]
    public class FindCamera { 
        [Required]
        public int Id { get; set; }
    }


    [Route("/api/Cameras/ByVendorAddress/{Address}", "GET")]
    public class FindCameraByAddress
    {
        [Required]
        public string Address { get; set; }
    }
}
