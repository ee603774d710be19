using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Holds data in the system's administrative log.
    /// </summary>
    [DataContract]
    [Table("AdministrativeLog")]
    public class AdministrativeLogEntry : IBelongToACustomer
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        [DataMember]
        [Key]
        [Bindable(false)]
        public virtual int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the log entry.
        /// </summary>
        /// <value>
        /// The log entry.
        /// </value>
        [DataMember]
        public string LogEntry
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the original values.
        /// </summary>
        /// <value>
        /// The original values.
        /// </value>
        [DataMember]
        public string OriginalValues
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the new values.
        /// </summary>
        /// <value>
        /// The new values.
        /// </value>
        [DataMember]
        public string NewValues
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the changed on.
        /// </summary>
        /// <value>
        /// The changed on.
        /// </value>
        [DataMember]
        public DateTime ChangedOn
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the source type.
        /// </summary>
        /// <value>
        /// The source type.
        /// </value>
        [DataMember]
        [StringLength(64)]
        public string SourceType { get; set; }

        /// <summary>
        /// Gets or sets the source id.
        /// </summary>
        /// <value>
        /// The source id.
        /// </value>
        [DataMember]
        public int? SourceId { get; set; }

        /// <summary>
        /// Sets the actor that caused this entry, filling in the source id and source type.
        /// </summary>
        /// <value>
        /// The actor, or <c>null</c> to clear the source.
        /// </value>
        [NotMapped]
        [IgnoreDataMember]
        public IActor Source 
        { 
            // This property is write-only. The actor itself is not kept, only its id and type
            // name, so the source cannot be read back as an object.
            set
            {
                // Both columns are set or cleared together, so after this setter runs SourceId and
                // SourceType are either both filled or both null.
                if(value != null)
                {
                    SourceId = value.Id;
                    // GetObjectType maps an Entity Framework proxy type back to its entity type,
                    // so a proxied AccessPrivilegeGroup is logged under its own class name rather
                    // than the generated one. The full name is then cut to its last dot-separated
                    // part, so ProtectorNet.Db.AccessPrivilegeGroup becomes AccessPrivilegeGroup.
                    // The result has to fit the 64-character limit on SourceType.
                    SourceType =
                        ObjectContext.GetObjectType(value.GetType())
                                     .ToString()
                                     .Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries)
                                     .Last();
                }
                else
                {
                    SourceId = null;
                    SourceType = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the customer.
        /// </summary>
        /// <value>
        /// The customer.
        /// </value>
        [IgnoreDataMember]
        public virtual Customer Customer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the customer id.
        /// </summary>
        /// <value>
        /// The customer id.
        /// </value>
        [Required]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [IgnoreDataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the administrator.
        /// </summary>
        /// <value>
        /// The administrator.
        /// </value>
        [IgnoreDataMember]
        public virtual Administrator Administrator
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the administrator id.
        /// </summary>
        /// <value>
        /// The administrator id.
        /// </value>
        [Required]
        [DisplayName("Administrator")]
        [ForeignKey("Administrator")]
        [DataMember]
        [IgnoreDataMember]
        public int AdministratorId { get; set; }
    }
}
