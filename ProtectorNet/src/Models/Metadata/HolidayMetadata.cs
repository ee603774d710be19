/*
 * Supplies label keys, descriptions and length limits through a MetadataType buddy class for the
 * Holiday entity's name, description, start date and recurrence flag.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(HolidayMetadata))]
    public partial class Holiday
    {
    }

    public partial class HolidayMetadata
    {
        [Display(Name = "Holiday_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Holiday_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        [Display(Name = "Holiday_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Holiday_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// InitialDate has no DataType.Date, so no date-only hint is given and the template follows
        /// the entity's property type.
        /// </summary>
        [Display(Name = "Holiday_InitialDate_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Holiday_InitialDate_Description")]
        public System.DateTime InitialDate { get; set; }
        /// <summary>
        /// WillReoccur is a separate flag, and nothing in these attributes ties it to InitialDate.
        /// </summary>
        [Display(Name = "Holiday_WillReoccur_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Holiday_WillReoccur_Description")]
        public bool WillReoccur { get; set; }
    }
}
