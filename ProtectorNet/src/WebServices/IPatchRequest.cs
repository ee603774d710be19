/*
 * A request to change the record with Id through an array of property updates.
 */
using ProtectorNet.Db.ModelBinder;

namespace ProtectorNet.WebServices
{
    public interface IPatchRequest
    {
        PatchPropertyUpdate[] Properties { get; set; }
        int Id { get; set; }
    }
}
