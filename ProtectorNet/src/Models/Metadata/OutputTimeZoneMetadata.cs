/*
 * Sets the label, length cap and text template for the OutputTimeZone entity's name through a
 * MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(OutputTimeZoneMetadata))]
    public partial class OutputTimeZone
    {
    }

    public partial class OutputTimeZoneMetadata
    {
        /// <summary>
        /// Unlike most names in these files, this one has no Description attribute.
        /// </summary>
        [Display(Name = "OutputTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Name { get; set; }
    }
}
