/*
 * Ascending or descending sort order; Asc is the default value zero.
 */
namespace ProtectorNet.WebServices
{
    public enum OrderByDirection
    {
        Asc,
        Desc
    }
}
