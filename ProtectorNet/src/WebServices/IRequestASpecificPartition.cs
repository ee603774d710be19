/*
 * Marks a request that targets one partition by its id.
 */
namespace ProtectorNet.WebServices
{
    public interface IRequestASpecificPartition
    {
        int PartitionId { get; set; }
    }
}
