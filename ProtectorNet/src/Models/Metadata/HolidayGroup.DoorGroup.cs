/*
 * Applies label, description and length metadata to the DoorGroupTimeZone entity. The buddy class
 * is named HolidayDoorGroupTimeZoneMetadata, and MetadataType links the two by type, not by name.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(HolidayDoorGroupTimeZoneMetadata))]
    public partial class DoorGroupTimeZone
    {
    }

    public partial class HolidayDoorGroupTimeZoneMetadata
    {
        [Display(Name = "HolidayDoorGroupTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayDoorGroupTimeZone_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "HolidayDoorGroupTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayDoorGroupTimeZone_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// The label key says CustomerIdentifier while the property is CustomerId. Only the
        /// property name must match the entity; the key just selects a resource string.
        /// </summary>
        [Display(Name = "HolidayDoorGroupTimeZone_CustomerIdentifier_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayDoorGroupTimeZone_CustomerIdentifier_Description")]
        public int CustomerId { get; set; }
    }
}
