/*
 * Gives the Site entity a length-capped name, a multi-line description and a time zone field, each
 * with a label key and a description, through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(SiteMetadata))]
    public partial class Site
    {
    }

    public partial class SiteMetadata
    {
        [Display(Name = "Site_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Site_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "Site_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Site_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// TimeZone is an int with no listed values; InitialConfiguration also has an int TimeZone,
        /// though that one carries no attributes.
        /// </summary>
        [Display(Name = "Site_TimeZone_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Site_TimeZone_Description")]
        public int TimeZone { get; set; }
    }
}
