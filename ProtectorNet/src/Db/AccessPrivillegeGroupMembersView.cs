/*
 * Maps each row of the database view named in its Table attribute to a serializable set of user,
 * reader and access group ids.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [Table("vwAccessPrivillegeGroupMembersView")]
    [DataContract]
    public class AccessPrivillegeGroupMembersView
    {
        [DataMember]
        public int UserId { get; set; }
        
        [DataMember]
        public int ReaderId { get; set; }

        [DataMember]
        public int AccessGroupId { get; set; }
    }
}
