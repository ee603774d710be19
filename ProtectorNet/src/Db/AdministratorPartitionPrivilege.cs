using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// One permission (by name) of one administrator on one partition.
    /// </summary>
    [DataContract]
    public class AdministratorPartitionPrivilege
    {
        [Key]
        [Column(Order = 1)]
        [DataMember]
        [ForeignKey("Administrator")]
        public int AdministratorId { get; set; }

        public virtual Administrator Administrator { get; set; }

        [Key]
        [Column(Order = 0)]
        [DataMember]
        [ForeignKey("Partition")]
        public int PartitionId { get; set; }

        public virtual Partition Partition { get; set; }

        [Key]
        [Column(Order = 2)]
        [DataMember]
        [ForeignKey("AvailablePermission")]
        public string AvailablePermissionId { get; set; }

        public virtual AvailablePermission AvailablePermission { get; set; }
    }

    /// <summary>
    /// One row per Permissions member, keyed by the member's name.
    /// </summary>
    [DataContract]
    public class AvailablePermission
    {
        [Key]
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Category { get; set; }
    }
}
