/*
 * Labels the Trigger entity's start and end times, logging flag and allowed drift through a
 * MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(TriggerMetadata))]
    public partial class Trigger
    {
    }

    public partial class TriggerMetadata
    {
        /// <summary>
        /// StartTime and EndTime are TimeSpan values, and nothing here requires EndTime to come
        /// after StartTime.
        /// </summary>
        [Display(Name = "Trigger_StartTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Trigger_StartTime_Description")]
        public TimeSpan StartTime { get; set; }
        [Display(Name = "Trigger_EndTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Trigger_EndTime_Description")]
        public TimeSpan EndTime { get; set; }
        [Display(Name = "Trigger_Logging_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Trigger_Logging_Description")]
        public bool Logging { get; set; }
        /// <summary>
        /// AllowedDrift is an int, and these annotations give it no Range attribute and no unit.
        /// </summary>
        [Display(Name = "Trigger_AllowedDrift_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Trigger_AllowedDrift_Description")]
        public int AllowedDrift { get; set; }
    }
}
