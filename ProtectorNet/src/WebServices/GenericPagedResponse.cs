using System.Collections.Generic;
using System.ComponentModel;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// A Generic type implementation of the IPagedResultSet
    /// </summary>
    public class GenericPagedResponse<T> : IPagedResultSet<T>
    {
        /// <summary>
        /// Total Number of Records
        /// </summary>
        [Description("Total Number of Records")]
        public int TotalRecords { get; set; }
        /// <summary>
        /// Result Set
        /// </summary>

        [Description("Result Set")]
        public List<T> Results { get; set; }
        /// <summary>
        /// Ordered By Column
        /// </summary>
        [Description("Ordered By Column")]
        public string OrderedBy { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Parameterless constructor is needed for deserialization.
        /// </summary>
        public GenericPagedResponse()
        {
        }

        /// <summary>
        /// Constructor for building an instance of the object from a list of matching results
        /// </summary>
        public GenericPagedResponse(IPagedResultSet<T> results)
        {
            // Copies the page from an existing result set; results must not be null and the
            // Results list is shared, not copied.
            TotalRecords = results.TotalRecords;
            Results = results.Results;
            OrderedBy = results.OrderedBy;
        }
    }
}
