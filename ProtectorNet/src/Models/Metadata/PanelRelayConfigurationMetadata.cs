/*
 * Annotates the PanelRelayConfiguration entity through a MetadataType buddy class: name, door
 * index, usage codes, position, normally-closed flag and event-reporting flag. Only the name has a
 * length cap.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(PanelRelayConfigurationMetadata))]
    public partial class PanelRelayConfiguration
    {
    }

    public partial class PanelRelayConfigurationMetadata
    {
        /// <summary>
        /// Name uses the String template and rejects values over 128 characters.
        /// </summary>
        [Display(Name = "PanelRelayConfiguration_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelRelayConfiguration_Name_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Name { get; set; }
        /// <summary>
        /// Unlike PanelInputConfigurationMetadata, this class annotates no ParentPanelId, so that
        /// property, if the entity has one, gets no label key from here.
        /// </summary>
        [Display(Name = "PanelRelayConfiguration_DoorIndex_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelRelayConfiguration_DoorIndex_Description")]
        public Nullable<int> DoorIndex { get; set; }
        /// <summary>
        /// RelayUsage and DefaultRelayUsage are separate codes with no listed values.
        /// </summary>
        [Display(Name = "PanelRelayConfiguration_RelayUsage_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelRelayConfiguration_RelayUsage_Description")]
        public int RelayUsage { get; set; }
        /// <summary>
        /// IndexOnPanel is unbounded here, as it is on the input and door configurations.
        /// </summary>
        [Display(Name = "PanelRelayConfiguration_IndexOnPanel_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelRelayConfiguration_IndexOnPanel_Description")]
        public int IndexOnPanel { get; set; }
        [Display(Name = "PanelRelayConfiguration_DefaultRelayUsage_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelRelayConfiguration_DefaultRelayUsage_Description")]
        public Nullable<int> DefaultRelayUsage { get; set; }
        /// <summary>
        /// IsNormallyClosed is a plain flag, and no attribute links it to the usage codes.
        /// </summary>
        [Display(Name = "PanelRelayConfiguration_IsNormallyClosed_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelRelayConfiguration_IsNormallyClosed_Description")]
        public bool IsNormallyClosed { get; set; }
        [Display(Name = "PanelRelayConfiguration_DoNotReportEvents_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("PanelRelayConfiguration_DoNotReportEvents_Description")]
        public Nullable<bool> DoNotReportEvents { get; set; }
    }
}
