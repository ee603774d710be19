/*
 * Abstract base for report requests carrying the page number and page size. Both are plain ints,
 * so a value that is never set stays zero.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public abstract class ReportBase
    {
        [DataMember(Order = 1)]
        [Description("Current Page Number")]
        public int CurrentPage { get; set; }

        [DataMember(Order = 2)]
        [Description("Number of Records Per Page")]
        public int PageSize { get; set; }
    }
}
