/*
 * Supplies label keys, descriptions and length caps for the SecurityLevel entity's name,
 * description, numeric level and disabled flag through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(SecurityLevelMetadata))]
    public partial class SecurityLevel
    {
    }

    public partial class SecurityLevelMetadata
    {        
        [Display(Name = "SecurityLevel_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SecurityLevel_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "SecurityLevel_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SecurityLevel_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// Level is an int with no Range attribute, so these annotations accept any value, negative
        /// ones included.
        /// </summary>
        [Display(Name = "SecurityLevel_Level_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SecurityLevel_Level_Description")]
        public int Level { get; set; }
        /// <summary>
        /// Disabled is a plain flag; at the metadata level it does not hide or lock the other
        /// fields.
        /// </summary>
        [Display(Name = "SecurityLevel_Disabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SecurityLevel_Disabled_Description")]
        public bool Disabled { get; set; }
    }
}
