/*
 * Generic base for paged report responses. It holds Results of type T together with the page
 * number, page size, total page count and a ResponseStatus.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public abstract class ReportResponse<T>
    {
        /// <summary>
        /// Leaves Results and ResponseStatus null and every count at zero.
        /// </summary>
        public ReportResponse()
        {

        }

        /// <summary>
        /// Copies the four values exactly as given, with no checks. TotalPages is not derived from
        /// the results, and ResponseStatus stays unset.
        /// </summary>
        public ReportResponse(int totalPages, int currentPage, int pageSize, List<T> results)
        {
            TotalPages = totalPages;
            CurrentPage = currentPage;
            PageSize = pageSize;
            Results = results;
        }

        [DataMember(Order = 1)]
        [Description("Current Page Number")]
        public int CurrentPage { get; set; }

        [DataMember(Order = 2)]
        [Description("Number of Records Per Page")]
        public int PageSize { get; set; }

        [DataMember(Order = 3)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 4)]
        [Description("Results of the report")]
        public List<T> Results { get; set; }

        /// <summary>
        /// TotalPages has Order 5, after Results, so it is serialized last.
        /// </summary>
        [DataMember(Order = 5)]
        [Description("Total Number of Pages Available")]
        public int TotalPages { get; set; }

    }
}
