/*
 * Gives the UserGroup entity its name and description metadata through HolidayUserGroupMetadata,
 * which MetadataType ties to it by type rather than by name.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(HolidayUserGroupMetadata))]
    public partial class UserGroup
    {
    }

    public partial class HolidayUserGroupMetadata
    {
        /// <summary>
        /// Capped at 128 characters.
        /// </summary>
        [Display(Name = "HolidayUserGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayUserGroup_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "HolidayUserGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("HolidayUserGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }

        /// <summary>
        /// CustomerId carries no attributes; it only has to match an entity property name.
        /// </summary>
        public int CustomerId { get; set; }
    }
}
