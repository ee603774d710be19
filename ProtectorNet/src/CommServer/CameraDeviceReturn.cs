/*
 * Carries a camera device's type, id, camera count and time zone in a plain object whose
 * properties can each be freely set.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Data.Entity.SqlServer;

namespace ProtectorNet.CommServer
{
    public class CameraDeviceReturn : ICameraDeviceReturn
    {
        public string DeviceType { get; set; }
        public int DeviceId { get; set; }
        public int CameraCount { get; set; }
        /// <summary>
        /// The time zone is kept as plain text, and nothing here checks its format.
        /// </summary>
        public string TimeZone { get; set; }
    }
}
