/*
 * Attribute holding a limit on camera-to-device associations per integrator, one unless set
 * otherwise.
 */
using System;

namespace ProtectorNet.CameraIntegration
{
    class CameraIntegratorConfigurationAttribute : Attribute
    {
        public int MaxCameraToDeviceAssociatons { get; set; }

        public CameraIntegratorConfigurationAttribute()
        {
            MaxCameraToDeviceAssociatons = 1;
        }
    }
}
