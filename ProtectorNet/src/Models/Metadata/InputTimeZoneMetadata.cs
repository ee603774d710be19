/*
 * Sets the label, length cap and text template for the InputTimeZone entity's name through a
 * MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(InputTimeZoneMetadata))]
    public partial class InputTimeZone
    {
    }

    public partial class InputTimeZoneMetadata
    {
        /// <summary>
        /// No Description attribute is present, so this name has a label only.
        /// </summary>
        [Display(Name = "InputTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Name { get; set; }
    }
}
