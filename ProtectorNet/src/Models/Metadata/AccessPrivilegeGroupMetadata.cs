/*
 * Attaches labels, descriptions, length limits and editor hints to the AccessPrivilegeGroup entity
 * through a buddy class. MetadataType makes the data annotations framework copy each attribute
 * below onto the entity property with the same name; the property types declared here are ignored.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(AccessPrivilegeGroupMetadata))]
    public partial class AccessPrivilegeGroup
    {
    }

    public partial class AccessPrivilegeGroupMetadata
    {
        /// <summary>
        /// UIHint names a custom template, HolidayTimeZoneGroup, which MVC looks for when this id
        /// is edited.
        /// </summary>
        [Display(Name = "AccessPrivilegeGroup_HolidayTimeZoneGroupId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("AccessPrivilegeGroup_HolidayTimeZoneGroupId_Description")]
        [UIHint("HolidayTimeZoneGroup")]
        public int HolidayTimeZoneGroupId { get; set; }
        [Display(Name = "AccessPrivilegeGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("AccessPrivilegeGroup_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "AccessPrivilegeGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("AccessPrivilegeGroup_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }

        /// <summary>
        /// With no attributes this entry adds nothing, but its name must still match an entity
        /// property.
        /// </summary>
        public string AccessPrivilegeGroupCode { get; set; }

        public int Priority { get; set; }
    }
}
