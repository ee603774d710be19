using System.ComponentModel;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Generic Update Response
    /// </summary>
    public class GenericUpdateResponse : IPatchResponse
    {
        /// <summary>
        /// Operation Status
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Unique Id of the Record
        /// </summary>
        [Description("Unique record id")]
        public int Id { get; set; }
        /// <summary>
        /// Number of Rows changed (if less than 0 an exception may have been thrown)
        /// </summary>
        [Description("Number of changes made")]
        public int Changes { get; set; }
    }
}
