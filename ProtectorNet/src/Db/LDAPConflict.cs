/*
 * Maps one credential conflict found by the LDAP import for a user, with the card, reader or floor
 * details involved. ConflictType and SiteCode are stored under the columns Conflict and
 * CardSiteCode. Every detail is nullable, so each conflict fills only the fields it concerns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// A credential the LDAP import could not give a user because it clashes with another
    /// (LDAPConflictType says how).
    /// </summary>
    [DataContract]
    public class LDAPConflict
    {
        [Key]
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        [Column("Conflict")]
        public LDAPConflictType ConflictType { get; set; }

        [DataMember]
        [Column("CardSiteCode")]
        public int? SiteCode { get; set; }

        [DataMember]
        public int? CardNumber { get; set; }

        [DataMember]
        public int? ReaderId { get; set; }

        [DataMember]
        public string ReaderName { get; set; }

        /// <summary>
        /// FloorId and ReaderId have no foreign key here, and the names stored beside them are
        /// plain text.
        /// </summary>
        [DataMember]
        public int? FloorId { get; set; }

        [DataMember]
        public string FloorName { get; set; }

        [DataMember]
        [ForeignKey("User")]
        public int UserId { get; set; }

        /// <summary>
        /// User has no DataMember, so data-contract serialization leaves it out even without
        /// IgnoreDataMember.
        /// </summary>
        public virtual User User { get; set; }
    }
}
