/*
 * POST request that synchronizes cameras of the integrator in {Id} for the listed groups; the
 * response returns cameras and groups. Both constructors create empty lists, so a fresh instance
 * holds empty lists rather than null.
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
    [Route("/api/CameraIntegrators/{Id}/Sync", "POST")]
    public class SyncronizeCameras : GenericFindRequest
    {
        public List<string> Groups { get; set; }
        public SyncronizeCameras()
        {
            Groups = new List<string>();
        }
    }

    public class SyncronizeCamerasResponse
    {
        public List<Camera> Results { get; set; }
        public List<string> Groups { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public SyncronizeCamerasResponse()
        {
            Results = new List<Camera>();
            Groups = new List<string>();
        }
    }


}
