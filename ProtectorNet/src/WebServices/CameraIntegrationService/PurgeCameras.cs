/*
 * DELETE request that purges cameras for the integrator in the path. The response lists the ids of
 * the purged cameras, plus a ResponseStatus for errors.
 */
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.CameraIntegration;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Route("/api/CameraIntegrators/{Id}/Purge", "DELETE")]
    public class PurgeCameras {
        [Required]
        public int Id { get; set; }
    }

    public class PurgeCamerasResponse
    {
        public List<int> CamerasPurged { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }
}
