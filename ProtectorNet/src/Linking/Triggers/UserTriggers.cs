/*
 * Three small records describe a user being added, updated or deleted in the database. Each stores
 * the user's id and partition and fixes Operation to the matching UserDbTriggers value.
 */
namespace ProtectorNet.Linking.Triggers
{
    using System.Data.SqlClient;
    using Db;
 
    public class AddDbUserTrigger
    {
        /// <summary>
        /// With private setters, only code inside the class can change these values, so they remain
        /// as the constructor captured them.
        /// </summary>
        public int UserId { get; private set; }
        public int PartitionId { get; private set;}
        public UserDbTriggers Operation { get; private set; }

        /// <summary>
        /// The user argument must be non-null because its Id is read; the same holds for the other
        /// two constructors.
        /// </summary>
        public AddDbUserTrigger(ITenantConfig tenant, int partitionId, User user)
        {
            this.UserId = user.Id;
            this.PartitionId = partitionId;
            this.Operation = UserDbTriggers.Added;

        }
    }

    public class UpdateDbUserTrigger
    {
        public int UserId { get; private set; }
        public int PartitionId { get; private set; }
        public UserDbTriggers Operation { get; private set; }

        public UpdateDbUserTrigger(ITenantConfig tenant, int partitionId, User user)
        {
            this.UserId = user.Id;
            this.PartitionId = partitionId;
            this.Operation = UserDbTriggers.Updated;
          
        }
    }

    public class DeleteDbUserTrigger
    {

        public int UserId { get; private set; }
        public int PartitionId { get; private set; }
        public UserDbTriggers Operation { get; private set; }

        public DeleteDbUserTrigger(ITenantConfig tenant,  int partitionId, User user)
        {
            this.UserId = user.Id;
            this.PartitionId = partitionId;
            this.Operation = UserDbTriggers.Deleted;
           
        }
    }
}
