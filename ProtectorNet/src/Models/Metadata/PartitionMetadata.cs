/*
 * Gives the Partition entity label keys and descriptions for its name and description through a
 * MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(PartitionMetadata))]
    public partial class Partition
    {
    }

    public partial class PartitionMetadata
    {
        /// <summary>
        /// Neither field has a StringLength, so these annotations impose no length limit.
        /// </summary>
        [Display(Name = "Partition_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Partition_Name_Description")]
        public string Name { get; set; }
        [Display(Name = "Partition_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Partition_Description_Description")]
        public string Description { get; set; }
    }
}
