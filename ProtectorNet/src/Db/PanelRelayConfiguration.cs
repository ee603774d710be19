using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Common;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Panel relay settings row, mapped for Entity Framework, OrmLite (table
    /// PanelRelayConfigurations) and data contract serialization. Its attribute sets mirror
    /// PanelInputConfiguration.
    /// </summary>
    [Serializable]
    [Alias("PanelRelayConfigurations")]
    [DataContract]
    public class PanelRelayConfiguration : IActor, IValidatableObject, IBelongToACustomer, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Usages under the names the web services compare RelayUsageVal with; the values are the
        /// stored ones (IORelayUsageOld on door panels, IORelayUsage on IO panels).
        /// </summary>
        public enum RelayUsage
        {
            Output = IORelayUsageOld.Aux_Out,
            AuxRelayOutput = IORelayUsageOld.Aux_Out,
            AlarmDynamic = IORelayUsageOld.Alarm_Interface,
            Controller = ProtectorNet.IORelayUsage.Aux_Out
        }

        /// <summary>
        /// Relay indexes on a door panel: the first aux output is Output 3 (index 2) in the
        /// default layout.
        /// </summary>
        public enum RelayType
        {
            AUX1 = 2
        }

        /// <summary>
        /// Computed, so EF, OrmLite and serialization all exclude it. Creating, editing or deleting
        /// a relay each count as a change to its parent panel.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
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
        /// Backing fields for RelayUsageVal and DefaultRelayUsageVal. Being byte, usage codes are
        /// limited to 0–255. Column and Alias map the properties to the RelayUsage and
        /// DefaultRelayUsage columns for both EF and OrmLite.
        /// </summary>
        protected byte relayUsage;
        protected byte relayDefaultUsage;
        /// <summary>The default function for this relay</summary>
        [DisplayName("DefaultRelayUsage")]
        [Column("DefaultRelayUsage")]
        [DataMember]
        [Required]
        [FieldDescription("PanelRelayConfiguration_DefaultRelayUsage_Description")]
        [PlaceHolder("PanelRelayConfiguration_DefaultRelayUsage_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DefaultRelayUsage_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Alias("DefaultRelayUsage")]
        public byte DefaultRelayUsageVal
        {
            get { return relayDefaultUsage; }
            set { relayDefaultUsage = value; }
        }

        /// <summary>The actual function this relay is used for</summary>
        [DisplayName("RelayUsage")]
        [Column("RelayUsage")]
        [DataMember]
        [Required]
        [FieldDescription("PanelRelayConfiguration_RelayUsage_Description")]
        [PlaceHolder("PanelRelayConfiguration_RelayUsage_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_RelayUsage_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Alias("RelayUsage")]
        public byte RelayUsageVal
        {
            get { return relayUsage; }
            set { relayUsage = value; }
        }

        /// <summary>Is this relay normally closed or open?</summary>
        [DataMember]
        [Required]
        [FieldDescription("PanelRelayConfiguration_IsNormallyClosed_Description")]
        [PlaceHolder("PanelRelayConfiguration_IsNormallyClosed_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_IsNormallyClosed_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Sets if the relay is normally closed")]
        public Boolean IsNormallyClosed { get; set; }

        /// <summary>The physical location the relay is attached to</summary>
        [DataMember]
        [Required]
        [Bindable(false)]
        [Range(0, 63)]
        [FieldDescription("PanelRelayConfiguration_IndexOnPanel_Description")]
        [PlaceHolder("PanelRelayConfiguration_IndexOnPanel_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_IndexOnPanel_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("The physical location the relay is attached to")]
        public Int32 IndexOnPanel { get; set; }

        //Door relay specific / external buzzer specific
        /// <summary>Sets which door the relay is associated with on the door panel</summary>
        [DataMember]
        [Bindable(false)]
        [Required]
        [Range(0, 15)]
        [FieldDescription("PanelRelayConfiguration_DoorIndex_Description")]
        [PlaceHolder("PanelRelayConfiguration_DoorIndex_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DoorIndex_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Sets which door the relay is associated with on the door panel")]
        public Int32 DoorIndex { get; set; }

        /// <summary>Name of the relay</summary>
        [DataMember]
        [Bindable(false)]
        [IgnorePanelChange]
        [Required]
        [FieldDescription("PanelRelayConfiguration_Name_Description")]
        [PlaceHolder("PanelRelayConfiguration_Name_PlaceHolder")]
        [StringLength(128, MinimumLength = 2)]
        [Display(Name = "PanelRelayConfiguration_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public String Name { get; set; }

        /// <summary>Sets if events are reported when this relay changes state</summary>
        [DataMember]
        [Required]
        [FieldDescription("PanelRelayConfiguration_DoNotReportEvents_Description")]
        [PlaceHolder("PanelRelayConfiguration_DoNotReportEvents_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DoNotReportEvents_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Sets if events are reported when this relay changes state")]
        public Boolean DoNotReportEvents { get; set; }

        //External buzzer only
        /// <summary>External buzzer only. Sets if buzzer can be activated by all doors associated to the panel</summary>
        [DataMember]
        [SupportsModelBinding]
        [Description("External buzzer only. Sets if buzzer can be activated by all doors associated to the panel")]
        public Boolean GlobalExternalBuzzer { get; set; }

        /// <summary>External buzzer only. Disables held open from activating buzzer</summary>
        [DataMember]
        [SupportsModelBinding]
        [Description("External buzzer only. Disables held open from activating buzzer")]
        public Boolean GlobalExternalBuzzerDisableHeldOpen { get; set; }

        /// <summary>
        /// Only EF loads this. OrmLite and serializers skip it, so ParentPanelId carries the link.
        /// </summary>
        [IgnoreDataMember]
        [Bindable(false)]
        [Ignore]
        public virtual HardwarePanel ParentPanel { get; set; }

        [DataMember]
        [Bindable(false)]
        [DisplayName("ParentPanel")]
        [ForeignKey("ParentPanel")]
        public Int32 ParentPanelId { get; set; }

        /// <summary>
        /// Same split as ParentPanel, so OrmLite stores and serializers send only CustomerId.
        /// </summary>
        [IgnoreDataMember]
        [Bindable(false)]
        [Ignore]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Required never fails on a non-nullable int, so an unset CustomerId stays 0 and still
        /// passes.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        [Required]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        public Int32 CustomerId { get; set; }

        /// <summary>
        /// Adds no rules of its own, so only the attribute checks apply: IndexOnPanel 0–63,
        /// DoorIndex 0–15 and Name length 2–128. The buzzer flags carry no checks and are accepted
        /// with any relay usage.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
		
		/// <summary>
		/// The partition comes from the parent panel and costs one query per call. If no panel
		/// matches ParentPanelId, FirstOrDefault yields 0 instead of throwing.
		/// </summary>
		public int GetPartitionId(MainDatabaseContext dbContext)
        {
            return dbContext.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefault();
        }
    }
}
