/*
 * GetGroups asks an integrator for its camera groups, and GetGroupsResponse returns them as string
 * key and value pairs.
 */
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.CameraIntegration;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Route("/api/CameraIntegrators/{Id}/Groups", "Get")]
    [LiceningBlockedGetRequestFilter]
    public class GetGroups : GenericFindRequest { }


    public class GetGroupsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Lets a caller tell an integrator that has no groups apart from one that lacks group
        /// support. Groups is not initialized, so it may be null.
        /// </summary>
        public bool SupportsGroups { get; set; }
        public List<KeyValuePair<String,String>> Groups { get; set; }
    }


}
