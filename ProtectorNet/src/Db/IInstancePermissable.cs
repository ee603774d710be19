/*
 * Contract for entities that expose a read-only integer Id marked as the key.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    public interface IInstancePermissable
    {
        [Key]
        int Id { get;}
    }

   
}
