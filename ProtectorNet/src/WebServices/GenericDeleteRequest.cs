using System.ComponentModel;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Default Request para for deleting records 
    /// </summary>
    public class GenericDeleteRequest
    {
        /// <summary>
        /// Unique Id of the Record
        /// </summary>
        [Description("Unique Id of the Record")]
        public int Id { get; set; }
    }
}
