/*
 * Annotates the OneTimeRunTimeZone entity through a MetadataType buddy class: name, description,
 * door or floor link, mode, state, and start and stop times.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(OneTimeRunTimeZoneMetadata))]
    public partial class OneTimeRunTimeZone
    {
    }

    public partial class OneTimeRunTimeZoneMetadata
    {
        /// <summary>
        /// A name over 128 characters fails; null passes.
        /// </summary>
        [Display(Name = "OneTimeRunTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("OneTimeRunTimeZone_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        /// <summary>
        /// Up to 1024 characters, shown as a text area.
        /// </summary>
        [Display(Name = "OneTimeRunTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("OneTimeRunTimeZone_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// DoorId and FloorId are both declared nullable. These attributes do not require exactly
        /// one of them, so both or neither pass.
        /// </summary>
        [Display(Name = "OneTimeRunTimeZone_DoorId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("OneTimeRunTimeZone_DoorId_Description")]
        public Nullable<int> DoorId { get; set; }
        [Display(Name = "OneTimeRunTimeZone_FloorId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("OneTimeRunTimeZone_FloorId_Description")]
        public Nullable<int> FloorId { get; set; }
        /// <summary>
        /// Mode and TimeSpanState are integer codes with no listed values and no Range attribute.
        /// </summary>
        [Display(Name = "OneTimeRunTimeZone_Mode_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("OneTimeRunTimeZone_Mode_Description")]
        public int Mode { get; set; }
        [Display(Name = "OneTimeRunTimeZone_TimeSpanState_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("OneTimeRunTimeZone_TimeSpanState_Description")]
        public int TimeSpanState { get; set; }
        /// <summary>
        /// StartTime has no DataType hint, so the editor template comes from the entity's property
        /// type.
        /// </summary>
        [Display(Name = "OneTimeRunTimeZone_StartTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("OneTimeRunTimeZone_StartTime_Description")]
        public System.DateTime StartTime { get; set; }
        /// <summary>
        /// Nothing here compares StopTime with StartTime, so a stop time before the start passes
        /// these annotations.
        /// </summary>
        [Display(Name = "OneTimeRunTimeZone_StopTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("OneTimeRunTimeZone_StopTime_Description")]
        public System.DateTime StopTime { get; set; }
    }
}
