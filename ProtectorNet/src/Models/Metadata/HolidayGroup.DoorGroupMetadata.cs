/*
 * Gives the DoorGroup entity a length-capped name and a multi-line description, each with a
 * resource label key, through the HolidayDoorGroupMetadata buddy class named by MetadataType.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(HolidayDoorGroupMetadata))]
    public partial class DoorGroup
    {
    }

    public partial class HolidayDoorGroupMetadata
    {
        /// <summary>
        /// Names longer than 128 characters fail validation; null passes.
        /// </summary>
        [Display(Name = "HolidayDoorGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayDoorGroup_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        /// <summary>
        /// Up to 1024 characters, edited as a text area.
        /// </summary>
        [Display(Name = "HolidayDoorGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayDoorGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
    }
}
