/*
 * One row of a muster report: the person, the area, the reader of the last activity and camera
 * association values held as strings. AreaNumber may be null, while LastActivity and ReaderId
 * cannot be.
 */
using System;

namespace ProtectorNet.WebServices.ReportsService
{
    public class MusterReportEntry
    {
        public string AreaName { get; set; }

        public int? AreaNumber { get; set; }

        public string CameraAssociationDevice { get; set; }

        public string CameraAssociationTime { get; set; }

        public string FirstName { get; set; }

        public DateTime LastActivity { get; set; }

        public string LastName { get; set; }

        public int ReaderId { get; set; }

        public string ReaderName { get; set; }

    }
}
