/*
 * Adds a label, description and length cap to the UserTimeZone entity's name and description
 * through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(UserTimeZoneMetadata))]
    public partial class UserTimeZone
    {
    }

    public partial class UserTimeZoneMetadata
    {
        /// <summary>
        /// Names over 128 characters fail; null passes.
        /// </summary>
        [Display(Name = "UserTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserTimeZone_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "UserTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserTimeZone_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        
        /// <summary>
        /// CustomerId has no attributes, so it adds no metadata and only has to name an entity
        /// property.
        /// </summary>
        public int CustomerId { get; set; }
    }
}
