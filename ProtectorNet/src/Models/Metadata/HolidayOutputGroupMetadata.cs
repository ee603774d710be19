/*
 * Adds a label, description and length cap to the HolidayOutputGroup entity's name and description
 * through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(HolidayOutputGroupMetadata))]
    public partial class HolidayOutputGroup
    {
    }

    public partial class HolidayOutputGroupMetadata
    {
        /// <summary>
        /// Names over 128 characters fail validation; null or empty names pass, since no Required
        /// attribute is present.
        /// </summary>
        [Display(Name = "HolidayOutputGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayOutputGroup_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        /// <summary>
        /// Edited as a text area, up to 1024 characters.
        /// </summary>
        [Display(Name = "HolidayOutputGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayOutputGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
    }
}
