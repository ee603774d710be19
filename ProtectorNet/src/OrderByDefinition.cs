/*
 * Holds one sort key for a query, a direction plus a property name, and marks both as data members
 * so they serialize with the data contract.
 */
using System.Runtime.Serialization;

namespace ProtectorNet
{
    [DataContract]
    public class OrderByDefinition
    {
        [DataMember]
        public OrderByDirection Direction { get; set; }

        [DataMember]
        public string PropertyName { get; set; }

        public OrderByDefinition()
        {
        }

        public OrderByDefinition( OrderByDirection direction, string propName )
        {
            Direction = direction;
            PropertyName = propName;
        }
    }
}
