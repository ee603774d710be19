/*
 * Describes one input on a hardware panel as a record that OrmLite, Entity Framework and
 * DataContract serialization can all handle, with each attribute set aimed at one of them. The
 * input's usage, default usage and action code live in protected fields and are exposed through
 * the *Val properties, which map to columns without the suffix. The input reports that adding,
 * deleting or modifying it affects its parent panel. It has no partition of its own, so
 * GetPartitionId reads it from the parent panel through ParentPanelId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;
using System.Runtime.Serialization;


namespace ProtectorNet.Db
{
    /// <summary>
    /// Under DataContract, DataContractSerializer writes only members marked DataMember, so the
    /// navigation properties and AffectsChanges stay out of the wire format.
    /// </summary>
    [Serializable]
    [Alias("PanelInputConfigurations")]
    [DataContract]
    public class PanelInputConfiguration : IActor, IValidatableObject, IBelongToACustomer, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Computed on every read and excluded from OrmLite, DataContract output and Entity
        /// Framework mapping, so it never reaches a column.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
            // Every instance returns the same combined flags, so any add, delete or modify of an
            // input counts as a change to its parent panel.
            get
            {
                // type of changes that affect parent
                return PanelChangeAffectsMethod.Add | PanelChangeAffectsMethod.Delete | PanelChangeAffectsMethod.Modify;
            }
        }
        
        [DataMember]
        [Bindable(false)]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// A plain Int32, so a new instance starts at usage 0 until a value is set.
        /// </summary>
        protected Int32 inputUsage; 
        /// <summary>
        /// Nullable, so DefaultInputUsageVal stays null until a value is assigned or loaded.
        /// </summary>
        protected Int32? inputDefaultUsage;
        /// <summary>The function this panel input is used for</summary>
        [DisplayName("InputUsage")]
        [Column("InputUsage")]
        [DataMember]
        [Required]
        [FieldDescription("PanelInputConfiguration_InputUsage_Description")]
        [PlaceHolder("PanelInputConfiguration_InputUsage_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_InputUsage_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Alias("InputUsage")]
        public Int32 InputUsageVal
        {
            get { return inputUsage; }
            set { inputUsage = value; }
        }

        /// <summary>Should use a supervised input. This does NOT affect database</summary>
        [DataMember]
        [Required]
        [FieldDescription("PanelInputConfiguration_IsSupervised_Description")]
        [PlaceHolder("PanelInputConfiguration_IsSupervised_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IsSupervised_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public Boolean IsSupervised { get; set; }

        /// <summary>Is the input inverted? Makes positives negatives if set</summary>
        [DataMember]
        [Required]
        [FieldDescription("PanelInputConfiguration_IsInverted_Description")]
        [PlaceHolder("PanelInputConfiguration_IsInverted_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IsInverted_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public Boolean IsInverted { get; set; }


        /// <summary>
        /// New instances start at 0xFF (255) rather than null, while a null loaded from the column
        /// still replaces it.
        /// </summary>
        protected Nullable<Int32> inputActionCode = 0xFF;

        /// <summary>
        /// The property keeps the Val suffix while Column maps it to InputActionCode.
        /// </summary>
        [DisplayName("InputActionCode")]
        [Column("InputActionCode")]
        [DataMember]
        public Nullable<Int32> InputActionCodeVal
        {
            get { return inputActionCode; }
            set { inputActionCode = value; }
        }

        [DisplayName("DefaultInputUsage")]
        [Column("DefaultInputUsage")]
        [DataMember]
        public Nullable<Int32> DefaultInputUsageVal
        {
            get { return inputDefaultUsage; }
            set { inputDefaultUsage = value; }
        }

        /// <summary>Sets if events related to this input should be reported</summary>
        [DataMember]
        [Required]
        [FieldDescription("PanelInputConfiguration_DoNotReportEvents_Description")]
        [PlaceHolder("PanelInputConfiguration_DoNotReportEvents_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_DoNotReportEvents_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public Boolean DoNotReportEvents { get; set; }

        /// <summary>The physical location the input is attached to</summary>
        [DataMember]
        [Required]
        [Bindable(false)]
        [Range(0, 63)]
        [FieldDescription("PanelInputConfiguration_IndexOnPanel_Description")]
        [PlaceHolder("PanelInputConfiguration_IndexOnPanel_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IndexOnPanel_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public Int32 IndexOnPanel { get; set; }

        /// <summary>Name of the input</summary>
        [DataMember]
        [Bindable(false)]
        [IgnorePanelChange]
        [Required]
        [StringLength(128, MinimumLength = 2)]
        [FieldDescription("PanelInputConfiguration_Name_Description")]
        [PlaceHolder("PanelInputConfiguration_Name_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public String Name { get; set; }

        /// <summary>
        /// The navigation is excluded from DataContract output and OrmLite, so the parent panel
        /// travels only as ParentPanelId.
        /// </summary>
        [IgnoreDataMember]
        [Bindable(false)]
        [IgnoreAttribute]
        public virtual HardwarePanel ParentPanel { get; set; }

        /// <summary>
        /// ForeignKey ties this id to the ParentPanel navigation for Entity Framework, and
        /// GetPartitionId looks the panel up by this value.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        [DisplayName("ParentPanel")]
        [ForeignKey("ParentPanel")]
        public Int32 ParentPanelId { get; set; }

        /// <summary>
        /// Like ParentPanel, only the id below is stored or serialized.
        /// </summary>
        [IgnoreDataMember]
        [Bindable(false)]
        [IgnoreAttribute]
        public virtual Customer Customer { get; set; }

        [DataMember]
        [Bindable(false)]
        [Required]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        public Int32 CustomerId { get; set; }

        /// <summary>
        /// Always returns an empty list, so the object-level step adds no errors beyond the
        /// attribute checks such as Range and StringLength.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
		/// <summary>
		/// Runs a query against the given context on each call, so the partition follows the parent
		/// panel as it is now.
		/// </summary>
		public int GetPartitionId(MainDatabaseContext dbContext)
        {
            // If no panel has this ParentPanelId, FirstOrDefault on the int projection returns 0.
            // For example, ParentPanelId 7 with no panel 7 gives partition 0.
            return dbContext.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefault();
        }

    }
}
