/*
 * Marks a request that targets several partitions, given as an id array.
 */
namespace ProtectorNet.WebServices
{
    public interface IRequestManyPartitions
    {
        int[] PartitionIds { get; set; }
    }
}
