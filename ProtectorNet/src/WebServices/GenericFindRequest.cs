using System.ComponentModel;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Generic Find Request for finding by unique ID
    /// </summary>
    public abstract class GenericFindRequest
    {
        /// <summary>
        /// Unique Id of the record
        /// </summary>
        [Description("Unique Id of the record")]
        public int Id { get; set; }
    }
}
