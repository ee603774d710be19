/*
 * Defines small contracts that database models implement: row-version concurrency, customer and
 * partition ownership, display fields, soft deletion and default setup. Indirect and multiple
 * partition ownership are resolved through a MainDatabaseContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    public interface IAmVersioned
    {
        /// <summary>
        /// ConcurrencyCheck and Timestamp make Entity Framework compare this value on update, so
        /// saving a stale copy fails with a concurrency error.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        byte[] TimeStamp { get; set; }
    }

    public interface IBelongToACustomer
    {
        int CustomerId { get; }
        Customer Customer { get; }
    }

    public interface IBelongToAPartition
    {
        int PartitionId { get; set; }
        Partition Partition { get; set; }
    }

    public interface IBelongToAPartitionIndirectly
    {
        int GetPartitionId(MainDatabaseContext dbContext);
    }

    public interface IBelongToManyPartitions
    {
        IEnumerable<int> GetPartitionIds(MainDatabaseContext dbContext);
    }

    public interface IDisplayable
    {
        int Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
    }

    public interface ISoftDeletable
    {
        DateTime? DeletedOn { get; set; }
        bool Deleted { get; }
    }

    public interface ISupportDefaultValues
    {
        void SetDefaults();
    }
}
