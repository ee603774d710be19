/*
 * Carries a record Id and the array of property updates to apply to it, through the IPatchRequest
 * contract.
 */
using ProtectorNet.Db.ModelBinder;
using System.ComponentModel;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Generic Update Request
    /// </summary>
    public class GenericUpdateRequest : IPatchRequest
    {
        [Description("Properties to Update")]
        public PatchPropertyUpdate[] Properties { get; set; }

        [Description("Unique Record Id")]
        public int Id { get; set; }
    }
}
