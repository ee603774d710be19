/*
 * Labels and limits the Map entity's partition, name, description, binary content and site through
 * a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(MapMetadata))]
    public partial class Map
    {
    }

    public partial class MapMetadata
    {
        /// <summary>
        /// PartitionId has no Range or UIHint, so any integer passes.
        /// </summary>
        [Display(Name = "Map_PartitionId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Map_PartitionId_Description")]
        public int PartitionId { get; set; }
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        [Display(Name = "Map_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Map_Name_Description")]
        public string Name { get; set; }
        /// <summary>
        /// Description has the multi-line hints but no StringLength, so these annotations do not
        /// cap its length.
        /// </summary>
        [Display(Name = "Map_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Map_Description_Description")]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// Binary carries no attributes, so it gets no label and no template hint.
        /// </summary>
        public byte[] Binary { get; set; }
        [Display(Name = "Map_SiteId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Map_SiteId_Description")]
        public int SiteId { get; set; }
    }
}
