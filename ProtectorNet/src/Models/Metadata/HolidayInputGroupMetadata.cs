/*
 * Adds a label, description and length cap to the HolidayInputGroup entity's name and description
 * through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(HolidayInputGroupMetadata))]
    public partial class HolidayInputGroup
    {
    }

    public partial class HolidayInputGroupMetadata
    {
        [Display(Name = "HolidayInputGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayInputGroup_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "HolidayInputGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayInputGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }

        /// <summary>
        /// CustomerId has no attributes, so it gets no label key and no validation; the declaration
        /// only has to name an entity property.
        /// </summary>
        public int CustomerId { get; set; }
    }
}
