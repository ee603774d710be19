/*
 * Supplies display and validation attributes for the Administrator entity: first and last names, a
 * full-access flag, an email address and a password pair. They come through a MetadataType buddy
 * class whose attributes are merged onto entity properties with matching names.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(AdministratorMetadata))]
    public partial class Administrator
    {
    }

    public partial class AdministratorMetadata
    {
        [Display(Name = "Administrator_FirstName_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Administrator_FirstName_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string FirstName { get; set; }
        [Display(Name = "Administrator_LastName_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Administrator_LastName_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string LastName { get; set; } 
        [Display(Name = "Administrator_FullAccess_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Administrator_FullAccess_Description")]
        public bool FullAccess { get; set; }
        /// <summary>
        /// DataType.EmailAddress and UIHint("Email") only steer rendering and neither checks the
        /// address format, so only the 1024-character cap is enforced.
        /// </summary>
        [Display(Name = "Administrator_Email_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Administrator_Email_Description")]
        [StringLength(1024)]
        [DataType(DataType.EmailAddress)]
        [UIHint("Email")]
        public string Email { get; set; }
        /// <summary>
        /// DataType.Password makes the built-in editor template emit a masked password input; the
        /// 128-character cap applies to the bound value.
        /// </summary>
        [Display(Name = "Administrator_Password_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Administrator_Password_Description")]
        [StringLength(128)]
        [DataType(DataType.Password)]
        [UIHint("Password")]
        public string Password { get; set; }
        /// <summary>
        /// Has the same length and rendering rules as Password, but no Compare attribute is
        /// applied, so nothing here checks that the two values match.
        /// </summary>
        [Description("Administrator_PasswordConfirmation_Description")]
        [Display(Name = "Administrator_PasswordConfirmation_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [StringLength(128)]
        [DataType(DataType.Password)]
        [UIHint("Password")]
        public string PasswordConfirmation { get; set; }
    }
}
