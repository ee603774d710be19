/*
 * Paged response for the detailed muster report, with paging fields inherited from the generic
 * response base. Each nested entry describes one person by user id and name. The entry also names
 * the reader and the area tied to the row, gives the last activity time, and carries optional
 * camera association text and a custom field value.
 */
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public class MusterReportDetailedResponse : ReportResponse<MusterReportDetailedResponse.MusterReportEntry>
    {
        public class MusterReportEntry
        {
            [DataMember(Order = 1)]
            public string AreaName { get; set; }

            /// <summary>
            /// AreaNumber is nullable while AreaName is a string, so a row may carry neither.
            /// </summary>
            [DataMember(Order = 2)]
            public int? AreaNumber { get; set; }

            [DataMember(Order = 3)]
            public string CameraAssociationDevice { get; set; }

            [DataMember(Order = 4)]
            public string CameraAssociationTime { get; set; }
            
            [DataMember(Order = 5)]
            public string FirstName { get; set; }
            
            /// <summary>
            /// This is a non-nullable DateTime, unlike CameraAssociationTime, which is plain text,
            /// so every row holds a value here.
            /// </summary>
            [DataMember(Order = 6)]
            public DateTime LastActivity { get; set; }
            
            [DataMember(Order = 7)]
            public string LastName { get; set; }
            
            [DataMember(Order = 8)]
            public int ReaderId { get; set; }
            
            [DataMember(Order = 9)]
            public string ReaderName { get; set; }

            [DataMember(Order = 10)]
            public int UserId { get; set; }

            [DataMember(Order = 11)]
            public string CustomFieldValue { get; set; }
        }
    }
}
