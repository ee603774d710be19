/*
 * Attaches labels, descriptions and length limits to the Floor entity through a MetadataType buddy
 * class. It covers the floor number, name, description, holiday group, disabled flag, time zone
 * and elevator link.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(FloorMetadata))]
    public partial class Floor
    {
    }

    public partial class FloorMetadata
    {
        
        /// <summary>
        /// FloorNumber is an int with no Range attribute, so zero and negative numbers pass these
        /// annotations.
        /// </summary>
        [Display(Name = "Floor_FloorNumber_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Floor_FloorNumber_Description")]
        public int FloorNumber { get; set; }
        [Display(Name = "Floor_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Floor_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "Floor_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Floor_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// Unlike AccessPrivilegeGroup's property of the same name, this one has no UIHint, so it
        /// is edited with the default template.
        /// </summary>
        [Display(Name = "Floor_HolidayTimeZoneGroupId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Floor_HolidayTimeZoneGroupId_Description")]
        public int HolidayTimeZoneGroupId { get; set; }
        [Display(Name = "Floor_Disabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Floor_Disabled_Description")]
        public bool Disabled { get; set; }
        [Display(Name = "Floor_FloorTimeZoneId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Floor_FloorTimeZoneId_Description")]
        public Nullable<int> FloorTimeZoneId { get; set; }
        /// <summary>
        /// ElevatorId carries no attributes, so it has no label key; it is declared only so that it
        /// names an entity property.
        /// </summary>
        public int ElevatorId { get; set; }
    }
}
