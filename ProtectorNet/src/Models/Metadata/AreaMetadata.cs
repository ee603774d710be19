/*
 * Adds labels, descriptions and length limits to the Area entity's name and description through a
 * MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(AreaMetadata))]
    public partial class Area
    {
    }

    public partial class AreaMetadata
    {
        [Display(Name = "Area_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Area_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "Area_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Area_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }

        /// <summary>
        /// DefaultDoorId, AntiPassbackCriticalArea and ParentAreaId carry no attributes, so this
        /// class gives them no label key and no validation.
        /// </summary>
        public int DefaultDoorId { get; set; }

        public Boolean AntiPassbackCriticalArea { get; set; }

        public  int ParentAreaId { get; set; }
    }
}
