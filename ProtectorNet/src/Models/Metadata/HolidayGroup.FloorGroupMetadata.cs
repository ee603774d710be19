/*
 * Gives the FloorGroup entity its name and description metadata through the
 * HolidayFloorGroupMetadata buddy class that MetadataType names.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(HolidayFloorGroupMetadata))]
    public partial class FloorGroup
    {
    }

    public partial class HolidayFloorGroupMetadata
    {
        /// <summary>
        /// StringLength(128) rejects longer names and lets null through.
        /// </summary>
        [Display(Name = "HolidayFloorGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayFloorGroup_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        /// <summary>
        /// The MultilineText hint and data type both select the text-area template; the cap is 1024
        /// characters.
        /// </summary>
        [Display(Name = "HolidayFloorGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayFloorGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
    }
}
