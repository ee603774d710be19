/*
 * Adds a label, description and length cap to the UserHolidayGroup entity's name and description
 * through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(UserHolidayGroupMetadata))]
    public partial class UserHolidayGroup
    {
    }

    public partial class UserHolidayGroupMetadata
    {
        /// <summary>
        /// Names over 128 characters fail; null passes.
        /// </summary>
        [Display(Name = "UserHolidayGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserHolidayGroup_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "UserHolidayGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserHolidayGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }

        /// <summary>
        /// CustomerId has no attributes; the declaration only has to name an entity property.
        /// </summary>
        public int CustomerId { get; set; }
    }
}
