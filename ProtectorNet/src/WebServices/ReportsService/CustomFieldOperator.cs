/*
 * The comparisons a custom report field filter can use; values are implicit, from StartsWith (0)
 * through BetweenTime (11).
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public enum CustomFieldOperator
    {
        StartsWith,
        EndsWith,
        Contains,
        Equals,
        EqualsDate,
        EqualsTime,
        StartsOn,
        StartsOnTime,
        EndsOn,
        EndsOnTime,
        Between,
        BetweenTime,
    }
}
