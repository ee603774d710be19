/*
 * Carries the outcome of a user entering an area: the user, area, customer and partition involved
 * plus an APBStatusCode. Fields can be set one by one or all at once through the constructor.
 */
namespace ProtectorNet.APB
{
    public class UserEnterResult
    {
        public ProtectorNet.Db.User User
        {
            get;
            set;
        }
        public ProtectorNet.Db.Area Area
        {
            get;
            set;
        }
        public ProtectorNet.Db.Customer Customer
        {
            get;
            set;
        }
        public ProtectorNet.Db.Partition Partition
        {
            get;
            set;
        }
        public APBStatusCode Status
        {
            get;
            set;
        }

        public UserEnterResult()
        {
        }

        /// <summary>
        /// Arguments come in customer, partition, user, area, status order, not the order the
        /// properties are declared in, so positional calls must follow this signature.
        /// </summary>
        public UserEnterResult(ProtectorNet.Db.Customer customer, ProtectorNet.Db.Partition partition, ProtectorNet.Db.User user, ProtectorNet.Db.Area area, APBStatusCode status)
        {
            Customer = customer;
            Partition = partition;
            User = user;
            Area = area;
            Status = status;
        }
    }
}
