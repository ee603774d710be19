/*
 * Gives the ActionPlan entity its labels, descriptions, length caps and editor hints through a
 * MetadataType buddy class. Each Display name is a key looked up as a static property of
 * ModelFieldDescriptions, while each Description string is kept exactly as written.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(ActionPlanMetadata))]
    public partial class ActionPlan
    {
    }

    public partial class ActionPlanMetadata
    {

        [Display(Name = "ActionPlan_PartitionId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("ActionPlan_PartitionId_Description")]
        public int PartitionId { get; set; }
        /// <summary>
        /// StringLength(128) fails a non-null value longer than 128 characters; null passes, so
        /// this attribute does not check for an empty value.
        /// </summary>
        [StringLength(128)]
        [Display(Name = "ActionPlan_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("ActionPlan_Name_Description")]
        public string Name { get; set; }
        [Display(Name = "ActionPlan_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("ActionPlan_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// Display and Description both use the same resource key here.
        /// </summary>
        [Display(Name = "ActionPlan_PlanType_Description", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("ActionPlan_PlanType_Description")]
        public int PlanType { get; set; }
        [Display(Name = "ActionPlan_HighSecurity_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("ActionPlan_HighSecurity_Description")]
        public bool HighSecurity { get; set; }
        /// <summary>
        /// Carries no metadata; it only mirrors an entity property name.
        /// </summary>
        public string CommandOrder { get; set; }
    }
}
