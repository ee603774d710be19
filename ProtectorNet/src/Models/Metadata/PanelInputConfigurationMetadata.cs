/*
 * Annotates the PanelInputConfiguration entity with its name, its panel and door position, and the
 * current and default usage codes. It also covers an action code and target, and the supervised,
 * inverted and no-report flags. Attributes reach the entity through the MetadataType buddy
 * mechanism and are matched by property name; none of the numeric codes is bounded here.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(PanelInputConfigurationMetadata))]
    public partial class PanelInputConfiguration
    {
    }

    public partial class PanelInputConfigurationMetadata
    {
        /// <summary>
        /// Name is the only string, and the only field with a length cap of 128 characters.
        /// </summary>
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        [Display(Name = "PanelInputConfiguration_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_Name_Description")]
        public string Name { get; set; }
        [Display(Name = "PanelInputConfiguration_ParentPanelId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_ParentPanelId_Description")]
        public int ParentPanelId { get; set; }
        /// <summary>
        /// DoorIndex is nullable while IndexOnPanel is not; since buddy types are not copied, this
        /// difference matters only to readers of this class.
        /// </summary>
        [Display(Name = "PanelInputConfiguration_DoorIndex_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_DoorIndex_Description")]
        public Nullable<int> DoorIndex { get; set; }
        /// <summary>
        /// InputUsage and DefaultInputUsage are separate codes, and no attribute ties the default
        /// to the current value.
        /// </summary>
        [Display(Name = "PanelInputConfiguration_InputUsage_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_InputUsage_Description")]
        public int InputUsage { get; set; }
        [Display(Name = "PanelInputConfiguration_IndexOnPanel_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_IndexOnPanel_Description")]
        public int IndexOnPanel { get; set; }
        [Display(Name = "PanelInputConfiguration_DefaultInputUsage_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_DefaultInputUsage_Description")]
        public Nullable<int> DefaultInputUsage { get; set; }
        /// <summary>
        /// InputActionCode and InputTarget get label keys only, so a target without an action, or
        /// an action without a target, passes these annotations.
        /// </summary>
        [Display(Name = "PanelInputConfiguration_InputActionCode_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_InputActionCode_Description")]
        public int InputActionCode { get; set; }
        [Display(Name = "PanelInputConfiguration_InputTarget_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_InputTarget_Description")]
        public Nullable<int> InputTarget { get; set; }
        /// <summary>
        /// IsSupervised and IsInverted are independent flags.
        /// </summary>
        [Display(Name = "PanelInputConfiguration_IsSupervised_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_IsSupervised_Description")]
        public bool IsSupervised { get; set; }
        [Display(Name = "PanelInputConfiguration_IsInverted_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_IsInverted_Description")]
        public bool IsInverted { get; set; }
        /// <summary>
        /// DoNotReportEvents uses the same label style as its counterpart in
        /// PanelRelayConfigurationMetadata.
        /// </summary>
        [Display(Name = "PanelInputConfiguration_DoNotReportEvents_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelInputConfiguration_DoNotReportEvents_Description")]
        public Nullable<bool> DoNotReportEvents { get; set; }
    }
}
