using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.AD;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Tells the LDAP import which directory fields hold a user's card, site code or PIN.
    /// </summary>
    [DataContract]
    public class LDAPCredentialConfigurationItem
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public LDAPCredentialMethod CredentialMethod { get; set; }

        [DataMember]
        public LDAPCredentialType CredentialType { get; set; }

        [DataMember]
        public string SiteCodeField { get; set; }

        [DataMember]
        [Column("CardNumberField")]
        public string CardField { get; set; }

        [DataMember]
        [Column("PinNumberField")]
        public string PinField { get; set; }

        [DataMember]
        public int? FixedSiteCode { get; set; }

        [DataMember]
        [ForeignKey("Customer")]
        public int CustomerId { get; set; }

        public virtual Customer Customer { get; set; }

        /// <summary>
        /// The cards imported through this item (Card.LDAPFieldId).
        /// </summary>
        [ForeignKey("LDAPFieldId")]
        public virtual ICollection<Card> AssociatedCards { get; set; }
    }
}
