/*
 * Annotates the User entity: names, security level, role flags, door privilege flags, start and
 * expiry dates, and two picture paths. All of it comes through a MetadataType buddy class whose
 * attributes are merged by property name. Only the strings are length-capped; each flag and date
 * carries just a label key and a description.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(UserMetadata))]
    public partial class User
    {
    }

    public partial class UserMetadata
    {
        [Display(Name = "User_FirstName_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_FirstName_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string FirstName { get; set; }
        [Display(Name = "User_LastName_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_LastName_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string LastName { get; set; }
        /// <summary>
        /// SecurityLevelId has no UIHint, so it is edited with the default template for the
        /// entity's type rather than a named custom template.
        /// </summary>
        [Display(Name = "User_SecurityLevelId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_SecurityLevelId_Description")]
        public int SecurityLevelId { get; set; }
        [Display(Name = "User_IsMaster_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_IsMaster_Description")]
        public Nullable<bool> IsMaster { get; set; }
        [Display(Name = "User_IsSupervisor_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_IsSupervisor_Description")]
        public Nullable<bool> IsSupervisor { get; set; }
        /// <summary>
        /// This label uses the _LabelShort resource key variant, so the shorter string is shown.
        /// </summary>
        [Display(Name = "User_FirstCardInEnabled_LabelShort", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_FirstCardInEnabled_Description")]
        public Nullable<bool> FirstCardInEnabled { get; set; }
        [Display(Name = "User_IsSecurity_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_IsSecurity_Description")]
        public Nullable<bool> IsSecurity { get; set; }
        [Display(Name = "User_HandicapOpener_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_HandicapOpener_Description")]
        public Nullable<bool> HandicapOpener { get; set; }
        [Display(Name = "User_CanTripleSwipe_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_CanTripleSwipe_Description")]
        public Nullable<bool> CanTripleSwipe { get; set; }
        /// <summary>
        /// The property is spelled CanDisengageEmergancyAlarm while the keys say Emergency. The
        /// property spelling is what must match the entity, and the keys must match
        /// ModelFieldDescriptions.
        /// </summary>
        [Display(Name = "User_CanDisengageEmergencyAlarm_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_CanDisengageEmergencyAlarm_Description")]
        public Nullable<bool> CanDisengageEmergancyAlarm { get; set; }
        /// <summary>
        /// Nothing here requires ExpiresOn to fall after StartedOn, and neither date has a DataType
        /// hint.
        /// </summary>
        [Display(Name = "User_StartedOn_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_StartedOn_Description")]
        public Nullable<System.DateTime> StartedOn { get; set; }
        [Display(Name = "User_ExpiresOn_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_ExpiresOn_Description")]
        public Nullable<System.DateTime> ExpiresOn { get; set; }
        /// <summary>
        /// UIHint ImageUpload names a custom editor template. DataType.ImageUrl does not check that
        /// the path points at an image, and the stored path is capped at 128 characters.
        /// </summary>
        [Display(Name = "User_PathToProfilePicture_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_PathToProfilePicture_Description")]
        [StringLength(128)]
        [DataType(DataType.ImageUrl)]
        [UIHint("ImageUpload")]
        public string PathToProfilePicture { get; set; }
        /// <summary>
        /// The thumbnail path has the same template, data type and 128-character cap as the full
        /// picture path.
        /// </summary>
        [Display(Name = "User_PathToProfilePictureThumbnail_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("User_PathToProfilePictureThumbnail_Description")]
        [StringLength(128)]
        [DataType(DataType.ImageUrl)]
        [UIHint("ImageUpload")]
        public string PathToProfilePictureThumbnail { get; set; }
    }
}
