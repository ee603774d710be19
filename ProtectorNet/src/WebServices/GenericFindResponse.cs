using System.ComponentModel;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Generic Response for a find object request
    /// </summary>
    public class GenericFindResponse<T>
    {
        /// <summary>
        /// Record Result if found
        /// </summary>
        [Description("Record Result if found")]
        public T Result { get; set; }

        /// <summary>
        /// Holds error details on failure; Result stays default in that case.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Parameterless constructor is needed so serializers can create the response.
        /// </summary>
        public GenericFindResponse()
        {
        }

        /// <summary>
        /// Constructor for building a response around a found record
        /// </summary>
        public GenericFindResponse(T result)
        {
            Result = result;
        }
    }
}
