/*
 * Decorates the CameraIntegrator entity with labels, descriptions, length caps and editor hints
 * through a MetadataType buddy class. It covers the name, two address fields, the credentials and
 * a playback setting.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(CameraIntegratorMetadata))]
    public partial class CameraIntegrator
    {
    }

    public partial class CameraIntegratorMetadata
    {
        [Display(Name = "CameraIntegrator_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CameraIntegrator_Name_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Name { get; set; }
        /// <summary>
        /// DataType.Url with UIHint("Url") renders the value as a URL, but no format check is made,
        /// so any string up to 256 characters passes.
        /// </summary>
        [Display(Name = "CameraIntegrator_Address_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CameraIntegrator_Address_Description")]
        [StringLength(256)]
        [DataType(DataType.Url)]
        [UIHint("Url")]
        public string Address { get; set; }
        /// <summary>
        /// Has the same 256-character cap as Address but is rendered as plain text.
        /// </summary>
        [Display(Name = "CameraIntegrator_AddressAdditional_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CameraIntegrator_AddressAdditional_Description")]
        [StringLength(256)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string AddressAdditional { get; set; }
        [Display(Name = "CameraIntegrator_Username_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CameraIntegrator_Username_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Username { get; set; }
        /// <summary>
        /// The Password template masks the typed characters in the editor; the 128-character cap
        /// still applies.
        /// </summary>
        [Display(Name = "CameraIntegrator_Password_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CameraIntegrator_Password_Description")]
        [StringLength(128)]
        [DataType(DataType.Password)]
        [UIHint("Password")]
        public string Password { get; set; }
        /// <summary>
        /// An int with no Range attribute, so any integer passes validation here.
        /// </summary>
        [Display(Name = "CameraIntegrator_PlaybackSync_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CameraIntegrator_PlaybackSync_Description")]
        public int PlaybackSync { get; set; }
    }
}
