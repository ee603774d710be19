/*
 * Asks an integrator for its current time; QueryCameraIntegratorTimeResponse returns that time as
 * a string.
 */
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.CameraIntegration;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Route("/api/CameraIntegrators/{Id}/GetTime", "GET")]
    [Route("/api/CameraIntegrators/{Id}/GetTime/{TimeOffset}", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class QueryCameraIntegratorTime : GenericFindRequest
    {
        public DateTime? Time { get; set; }
        /// <summary>
        /// Both fields are nullable. The shorter route leaves TimeOffset null, the longer route
        /// fills it from the path, and Time is set only if it is sent outside the path.
        /// </summary>
        public int? TimeOffset { get; set; }
    }

    public class QueryCameraIntegratorTimeResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string Time { get; set; }
    }
}
