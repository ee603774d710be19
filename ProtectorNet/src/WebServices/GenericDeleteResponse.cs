/*
 * Returns the Id of a deleted record together with the ServiceStack status describing how the
 * delete call went.
 */
using System.ComponentModel;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Default Response for deletion
    /// </summary>
    public class GenericDeleteResponse
    {
        [Description("Unique Id of the record")]
        public int Id { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }
}
