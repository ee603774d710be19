/*
 * Sort direction, with ascending as 0 and descending as 1.
 */
namespace ProtectorNet
{
    public enum OrderByDirection : int
    {
        Asc = 0,
        Desc = 1,
    }
}
