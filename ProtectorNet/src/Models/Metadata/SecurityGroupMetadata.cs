/*
 * Supplies label keys, descriptions and length caps for the SecurityGroup entity's name,
 * description and system-group flag through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(SecurityGroupMetadata))]
    public partial class SecurityGroup
    {
    }

    public partial class SecurityGroupMetadata
    {        
        /// <summary>
        /// StringLength is listed first here, but attribute order has no effect on how it applies.
        /// </summary>
        [StringLength(128)]        
        [Display(Name = "SecurityGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SecurityGroup_Name_Description")]
        public string Name { get; set; }
        [Display(Name = "SecurityGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SecurityGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// IsSystemGroup gets only a label and a description, so nothing here makes it read-only in
        /// the editor.
        /// </summary>
        [Display(Name = "SecurityGroup_IsSystemGroup_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SecurityGroup_IsSystemGroup_Description")]
        public bool IsSystemGroup { get; set; }
    }
}
