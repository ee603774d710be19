/*
 * Defines two persisted entities: an action plan, which is named and typed content owned by a
 * customer and a partition, and its triggers, each of which points back to one plan through
 * ActionPlanId. Plans are soft-deleted, so Deleted is worked out from DeletedOn and not stored
 * separately. Each trigger fills its defaulted fields from its DefaultValue attributes when it is
 * constructed. Every plan field except HighSecurity and Salt is excluded from panel change
 * tracking, while no trigger field is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
    /// <summary>
    /// An ActionPlan is an automated action triggered by some event, from a predefined <see cref="ActionPlanTrigger"/>.
    /// </summary>
    [DataContract]
    public class ActionPlan : IBelongToACustomer, ISoftDeletable, IBelongToAPartition, IActor
    {
        [Key, IgnorePanelChange, DataMember]
        public int Id { get; set; }

        [Required]
        [SupportsModelBinding]
        [IgnorePanelChange, DataMember]
        public ActionPlanType PlanType { get; set; }

        /// <summary>
        /// Name is required, holds at most 120 characters and must not contain any of the listed
        /// punctuation. Description uses the same character list but has no length or required
        /// rule.
        /// </summary>
        [Required]
        [StringLength(120)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        [IgnorePanelChange, DataMember]
        public string Name { get; set; }

        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        [IgnorePanelChange, DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Contents has no length or character validation, unlike Name and Description.
        /// </summary>
        [SupportsModelBinding]
        [IgnorePanelChange, DataMember]
        public string Contents { get; set; }

        [IgnorePanelChange]
        [DataMember]
        public DateTime CreatedOn { get; set; }
        
        [IgnorePanelChange]
        public ICollection<ActionPlanTrigger> Triggers { get; set; }
        
        [IgnorePanelChange]
        [DataMember]
        public int CustomerId { get; set; }
        
        [IgnorePanelChange]
        public Customer Customer { get; set; }

        [IgnorePanelChange]
        [DataMember]
        public int PartitionId { get; set; }

        [IgnorePanelChange]
        public Partition Partition { get; set; }

        [IgnorePanelChange, DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Derived each time from DeletedOn, so setting DeletedOn back to null makes the plan count
        /// as not deleted. It has no DataMember attribute, so only DeletedOn is serialized.
        /// </summary>
        [IgnorePanelChange]
        public bool Deleted { get { return DeletedOn.HasValue; } }

        [SupportsModelBinding]
        [DataMember]
        public bool HighSecurity { get; set; }

        /// <summary>
        /// Left out of data contract serialization by IgnoreDataMember.
        /// </summary>
        [IgnoreDataMember] public int Salt { get; set; }

        public ActionPlan()
        {
            // Starts as an empty list so callers can add triggers to a new plan without checking
            // for null.
            Triggers = new List<ActionPlanTrigger>();
        }
    }

    /// <summary>
    /// An ActionPlanTrigger executes an <see cref="ActionPlan"/> based on specified criteria.
    /// </summary>
    public class ActionPlanTrigger : IBelongToAPartition, ISupportDefaultValues, IBelongToACustomer, IActor
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [SupportsModelBinding]
        public TriggerType  TriggerType { get; set; }

        /// <summary>
        /// Computed from TriggerType and marked NotMapped and ServiceStack Ignore, so it is never
        /// stored as a column.
        /// </summary>
        [NotMapped]
        [ServiceStack.DataAnnotations.IgnoreAttribute]
        public string Name { get { return this.TriggerType.ToString(); } }

        [ForeignKey("Customer")]
        public int CustomerId { get; set; }
        
        public Customer Customer { get; set; }

        [ForeignKey("Partition")]
        public int PartitionId { get; set; }

        public Partition Partition { get; set; }

        [ForeignKey("Site")]
        [SupportsModelBinding]
        public int? SiteId { get; set; }

        public Site Site { get; set; }

        [ForeignKey("User")]
        [SupportsModelBinding]
        public int? UserId { get; set; }

        public User User { get; set; }

        /// <summary>
        /// Unlike SiteId and UserId, DeviceId carries no foreign key attribute and has no matching
        /// navigation property.
        /// </summary>
        [SupportsModelBinding]
        public int? DeviceId { get; set; }

        [SupportsModelBinding]
        public int State { get; set; }

        [SupportsModelBinding]
        public DateTime? StartTime { get; set; }
        
        [SupportsModelBinding]
        public DateTime? EndTime { get; set; }

        [SupportsModelBinding]
        public string TimeZone { get; set; }

        /// <summary>
        /// The default combines all seven day flags with bitwise OR, so a new trigger covers every
        /// day of the week until the selection is narrowed.
        /// </summary>
        [SupportsModelBinding]
        [DefaultValue(DayOfWeekMultiSelection.Sunday | DayOfWeekMultiSelection.Monday | DayOfWeekMultiSelection.Tuesday | DayOfWeekMultiSelection.Wednesday | DayOfWeekMultiSelection.Thursday | DayOfWeekMultiSelection.Friday | DayOfWeekMultiSelection.Saturday)]
        public DayOfWeekMultiSelection Days { get; set; }

        [ForeignKey("ActionPlan")]
        [SupportsModelBinding]
        public int ActionPlanId { get; set; }

        public ActionPlan ActionPlan { get; set; }

        [SupportsModelBinding]
        [DefaultValue(10)]
        
        public int AllowedDrift { get; set; }

        [SupportsModelBinding]
        [DefaultValue(ProtectorNet.Linking.Logging.LogLevel.Info)]
        public ProtectorNet.Linking.Logging.LogLevel Logging { get; set; }

        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool Disabled { get; set; }

        [SupportsModelBinding]
        public int? Interval { get; set; }

        public ActionPlanTrigger()
        {
            // Defaults are applied inside the constructor, so they are in place before any object
            // initializer or model binder assigns values, and those later assignments replace
            // them.
            SetDefaults();
        }

        public void SetDefaults()
        {
            ProtectorNet.Data.DefaultsModelManager.SetToDefaults(this);
        }
    }
}
