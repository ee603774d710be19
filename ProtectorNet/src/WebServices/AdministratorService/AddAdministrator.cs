/*
 * Request body for creating an administrator through POST /api/Administrators, with field rules
 * held in validation attributes and one rule that spans fields in Validate. When
 * AuthenticationMethod is Local, the RequiredIf attributes make first name, last name, password
 * and confirmation mandatory, and Validate also requires Username to be a plain email address. For
 * any other method only Username and AuthenticationMethod are required. AddAdministratorResponse
 * carries back the new record's Id together with a ServiceStack ResponseStatus.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Mail;
using System.Runtime.Serialization;
using DataAnnotationsExtensions;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;

#endregion

namespace ProtectorNet.WebServices.AdministratorService
{
    [Route("/api/Administrators", "POST")]
    public class AddAdministrator : IValidatableObject
    {
        /// <summary>
        /// Only required for Local accounts, but the length and character limits apply whenever a
        /// value is given.
        /// </summary>
        [DataMember]
        [StringLength(64, MinimumLength = 2)]
        [RequiredIf("AuthenticationMethod", AuthenticationMethod.Local)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/',
            ':', ';', '"', '~', ',')]
        [Display(Name = "Administrator_FirstName_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [FieldDescription("Administrator_FirstName_Description")]
        [PlaceHolder("Administrator_FirstName_PlaceHolder")]
        public string FirstName { get; set; }

        [DataMember]
        [StringLength(64, MinimumLength = 2)]
        [RequiredIf("AuthenticationMethod", AuthenticationMethod.Local)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/',
            ':', ';', '"', '~', ',')]
        [Display(Name = "Administrator_LastName_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [FieldDescription("Administrator_LastName_Description")]
        [PlaceHolder("Administrator_LastName_PlaceHolder")]
        public string LastName { get; set; }

        /// <summary>
        /// '@' is left out of the forbidden characters, unlike in the name fields, so that email
        /// usernames can pass this check.
        /// </summary>
        [Required]
        [DataMember]
        [StringLength(255, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '!', '<', '>', '+', '=', '/', ':', ';', '"',
            '~')]
        [Display(Name = "Administrator_Email_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [FieldDescription("Administrator_Email_Description")]
        [PlaceHolder("Administrator_Email_PlaceHolder")]
        [Description("Unique Username of the administrator")]
        public string Username { get; set; }

        /// <summary>
        /// EqualTo compares this value with PasswordConfirmation, and StringLength limits both to
        /// between 6 and 16 characters.
        /// </summary>
        [RequiredIf("AuthenticationMethod", AuthenticationMethod.Local)]
        [DataMember]
        [StringLength(16, MinimumLength = 6)]
        [Display(Name = "Administrator_Password_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [EqualTo("PasswordConfirmation", ErrorMessage = "Password and Password Confirmation must match")]
        [FieldDescription("Administrator_Password_Description")]
        [PlaceHolder("Administrator_Password_PlaceHolder")]
        [MayNotContainValidator('<', '>')]
        public string Password { get; set; }

        [RequiredIf("AuthenticationMethod", AuthenticationMethod.Local)]
        [DataMember]
        [StringLength(16, MinimumLength = 6)]
        [Display(Name = "Administrator_PasswordConfirmation_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [FieldDescription("Administrator_PasswordConfirmation_Description")]
        [PlaceHolder("Administrator_PasswordConfirmation_PlaceHolder")]
        [MayNotContainValidator('<', '>')]
        public string PasswordConfirmation { get; set; }

        [DataMember]
        [Bindable(true)]
        [Display(Name = "Administrator_FullAccess_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [FieldDescription("Administrator_FullAccess_Description")]
        [PlaceHolder("Administrator_FullAccess_PlaceHolder")]
        [Description("Set if the administrator is a system admin, gives access to all functionality in all partitions")]
        public bool SystemAdmin { get; set; }

        /// <summary>
        /// Has no validation attributes, so null or an empty list is accepted here.
        /// </summary>
        [DataMember]
        public List<PartitionPrivileges> Privileges { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not assign the property. Whatever value arrives
        /// decides whether the RequiredIf rules and the email check apply.
        /// </summary>
        [Required]
        [DataMember]
        [DefaultValue(AuthenticationMethod.Local)]
        public AuthenticationMethod AuthenticationMethod { get; set; }

        /// <summary>
        /// Adds the email rule on top of the attribute rules and ties any failure to the Username
        /// member so it shows against that field. An empty list means no extra error.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();
            if (AuthenticationMethod == AuthenticationMethod.Local)
            {
                if (!IsValidEmail(Username))
                    result.Add(new ValidationResult("Username must be a valid email Address", new[] { "Username" }));
            }

            return result;
        }

        /// <summary>
        /// Returns false instead of throwing for null, empty or unparsable input, because every
        /// MailAddress exception is caught.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }


    /// <summary>
    /// Id identifies the created administrator, and ResponseStatus reports errors in ServiceStack's
    /// format.
    /// </summary>
    public class AddAdministratorResponse
    {
        public int Id { get; set; }
        public ServiceStack.ServiceInterface.ServiceModel.ResponseStatus ResponseStatus { get; set; }
    }
}
