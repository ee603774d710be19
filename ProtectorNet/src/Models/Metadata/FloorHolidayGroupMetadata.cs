/*
 * Adds a label, description and length cap to the FloorHolidayGroup entity's name and description
 * through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(FloorHolidayGroupMetadata))]
    public partial class FloorHolidayGroup
    {
    }

    public partial class FloorHolidayGroupMetadata
    {
        /// <summary>
        /// A name over 128 characters fails validation.
        /// </summary>
        [Display(Name = "FloorHolidayGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("FloorHolidayGroup_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        /// <summary>
        /// The multi-line hint gives a text area; more than 1024 characters fails, while null or
        /// empty passes.
        /// </summary>
        [Display(Name = "FloorHolidayGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("FloorHolidayGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
    }
}
