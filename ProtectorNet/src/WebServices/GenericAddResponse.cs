using System.ComponentModel;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// A default result containing the ID of a newly created record
    /// </summary>
    public class GenericAddResponse
    {
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        [Description("Unique Id of the Record")]
        public int Id { get; set; }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        [Description("Optional Message")]
        public string Message { get; set; }

        /// <summary>
        /// Filled by ServiceStack with error details when the add fails; left null on success.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }
}
