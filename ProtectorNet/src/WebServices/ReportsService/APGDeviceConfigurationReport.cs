/*
 * Declares the GET request for the APG device configuration report, which takes an optional list
 * of partition ids, along with the nested result shape it is reported in. Each result item carries
 * a partition id and name plus its access groups. Each group lists floor entries and reader
 * entries, and each entry pairs an elevator floor or a door reader with a time zone by id and
 * name.
 */
using ServiceStack.ServiceHost;
using System.Collections.Generic;
using System.Web;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/DeviceConfiguration/APGDevice", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class APGDeviceConfigurationReport : ReportBase
    {
        public List<int> PartitionIds { get; set; }  
    }

    public class APGDeviceConfigurationItem
    {
        public APGDeviceConfigurationItem() 
        {
            // Starting with an empty list means a freshly built item can be appended to without a
            // null check and serializes as an empty array rather than null.
            AccessGroups = new List<APGInfo>();
        }

        public List<APGInfo> AccessGroups { get; set; }
        public int PartitionId { get; set; }
        public string PartitionName { get; set; }

        public class APGInfo
        {
            public APGInfo()
            {
                Floors = new List<FloorInfo>();
                Readers = new List<ReaderInfo>();
            }

            public List<FloorInfo> Floors { get; set; }
            public int Id { get; set; }
            public string Name { get; set; }
            public List<ReaderInfo> Readers { get; set; }
        }

        /// <summary>
        /// One elevator floor with its time zone, held as ids plus display names.
        /// </summary>
        public class FloorInfo
        {
            public int ElevatorId { get; set; }
            public string ElevatorName { get; set; }
            public int FloorId { get; set; }
            public string FloorName { get; set; }
            public int TimeZoneId { get; set; }
            public string TimeZoneName { get; set; }
        }

        /// <summary>
        /// One door reader with its time zone, held as ids plus display names.
        /// </summary>
        public class ReaderInfo
        {
            public int DoorId { get; set; }
            public string DoorName { get; set; }
            public int ReaderId { get; set; }
            public string ReaderName { get; set; }
            public int TimeZoneId { get; set; }
            public string TimeZoneName { get; set; }
        }
    }

}
