/*
 * Stores one credential of a customer and derives its display text from either the PIN or the site
 * code and card number, chosen by PinOnly. Deletion is soft: Deleted turns true once DeletedOn
 * holds a time, and the row stays. Panel change tracking sees every card as affecting credential
 * media.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
    /// <summary>
    /// A credential of a user: a card (site code and number) with an optional PIN, or a PIN alone.
    /// </summary>
    [DataContract]
    public class Card : ISoftDeletable, IBelongToACustomer, IAffectPanelChanges, IActor
    {
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
            get { return PanelChangeAffectsMethod.CREDENTIAL_MEDIA_AFFECTED; }
        }

        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int SiteCode { get; set; }

        [DataMember]
        public int CardNumber { get; set; }

        [DataMember]
        public int PinNumber { get; set; }

        [DataMember]
        public bool PinOnly { get; set; }

        [DataMember]
        public bool Disabled { get; set; }

        [DataMember]
        public ObjectSource CardSource { get; set; }

        /// <summary>
        /// The LDAP credential configuration item this card was imported through, if any.
        /// </summary>
        [DataMember]
        public int? LDAPFieldId { get; set; }

        /// <summary>
        /// "SiteCode-CardNumber", or the PIN for a PIN-only credential.
        /// </summary>
        [NotMapped]
        [DataMember]
        public string FullDisplay
        {
            // With PinOnly set and PIN 1234 this gives "1234"; otherwise site code 12 and card
            // number 345 give "12-345", whatever the PIN.
            get { return PinOnly ? PinNumber.ToString() : string.Format("{0}-{1}", SiteCode, CardNumber); }
        }

        [IgnoreDataMember]
        [NotMapped]
        public string Name
        {
            get { return FullDisplay; }
        }

        [IgnoreDataMember]
        [NotMapped]
        public bool Deleted
        {
            // Deleted has no setter, so a card is marked deleted only by setting DeletedOn.
            get { return DeletedOn != null; }
        }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        public virtual User User { get; set; }

        /// <summary>
        /// Nullable, so a card can exist without a user.
        /// </summary>
        [DataMember]
        [ForeignKey("User")]
        public int? UserId { get; set; }

        public virtual Customer Customer { get; set; }

        [DataMember]
        public int CustomerId { get; set; }

        public Card() { }

        /// <summary>
        /// A PIN-only credential.
        /// </summary>
        public Card(int customerId, int pin)
        {
            CustomerId = customerId;
            PinNumber = pin;
            // PinOnly switches FullDisplay to the PIN; SiteCode and CardNumber stay 0.
            PinOnly = true;
        }

        public Card(int customerId, int siteCode, int cardNumber, int pin)
        {
            CustomerId = customerId;
            SiteCode = siteCode;
            CardNumber = cardNumber;
            // PinOnly stays false here, so FullDisplay shows site code and card number even when a
            // PIN is given.
            PinNumber = pin;
        }
    }
}
