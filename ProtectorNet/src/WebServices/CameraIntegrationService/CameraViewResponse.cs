/*
 * Response carrying a list of integrators, each with its list of cameras given as a pair of site
 * address and camera address. Both constructors create empty lists, so builders can call Add
 * directly and an empty result holds empty lists rather than null.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    using ProtectorNet.CameraIntegration;
    using ServiceStack.ServiceInterface.ServiceModel;

    public class CameraViewResponse
    {
        public List<Integrator> Results { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public CameraViewResponse()
        {
            Results = new List<Integrator>();
        }
        public class Integrator
        {
            public int Id { get; set; }
            public CameraIntegratorType Type { get; set; }
            public string Name { get; set; }
            public List<IntegratorCameras> Cameras { get; set; }

            public Integrator()
            {
                Cameras = new List<IntegratorCameras>();
            }
        }

        public class IntegratorCameras
        {
            public string SiteAddress { get; set; }
            public string CameraAddress { get; set; }
        }
    }
}
