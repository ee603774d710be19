/*
 * Applies label, description and length metadata to the FloorGroupTimeZone entity through
 * HolidayFloorGroupTimeZoneMetadata. MetadataType binds them by type, so the different class names
 * do not matter.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(HolidayFloorGroupTimeZoneMetadata))]
    public partial class FloorGroupTimeZone
    {
    }

    public partial class HolidayFloorGroupTimeZoneMetadata
    {
        [Display(Name = "HolidayFloorGroupTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayFloorGroupTimeZone_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "HolidayFloorGroupTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayFloorGroupTimeZone_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// CustomerId uses a CustomerIdentifier label key; the metadata match depends only on the
        /// property name, and no Range or Required attribute constrains the id here.
        /// </summary>
        [Display(Name = "HolidayFloorGroupTimeZone_CustomerIdentifier_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayFloorGroupTimeZone_CustomerIdentifier_Description")]
        public int CustomerId { get; set; }
    }
}
