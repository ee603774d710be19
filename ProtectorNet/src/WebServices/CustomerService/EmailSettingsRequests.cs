/*
 * Defines the request and response shapes for changing a customer's outgoing SMTP email settings
 * through a PUT to /api/Customer/Email. No handler logic lives here. Each field carries length,
 * range and conditional-required rules, along with resource keys for its label, placeholder and
 * help text. The response reports whether a test email went out and carries a ServiceStack
 * ResponseStatus for errors.
 */
using System;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Common;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Web;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;


namespace ProtectorNet.WebServices.CustomerService
{
    #region Response Wrappers
    /// <summary>
    /// Adds no members, so callers get exactly the fields of GenericUpdateResponse under a
    /// customer-settings name.
    /// </summary>
    public class UpdateCustomerSettingsResponse : GenericUpdateResponse
    {

    }
    #endregion

    #region Email Settings Service

    /// <summary>
    /// The route binds this DTO to PUT only, so a GET or POST to the same path does not reach a
    /// handler for it.
    /// </summary>
    [Route("/api/Customer/Email", "PUT")]
    [IgnoreLicenseRequestFilter]
    public class UpdateEmailSettings
    {
        [DataMember]
        [StringLength(255)]
        [FieldDescription("EmailConfiguration_Username_Description")]
        [PlaceHolder("EmailConfiguration_Username_PlaceHolder")]
        [Display(Name = "EmailConfiguration_Username_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [Description("The username required for authenticating and sending email via SMTP")]
        public string Username { get; set; }
        
        /// <summary>
        /// The limit is 512 characters, twice the Username limit of 255.
        /// </summary>
        [StringLength(512)]
        [DataMember]
        [FieldDescription("EmailConfiguration_Password_Description")]
        [PlaceHolder("EmailConfiguration_Password_PlaceHolder")]
        [Display(Name = "EmailConfiguration_Password_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [Description("The password required for authenticating and sending email via SMTP")]
        public string Password { get; set; }

        /// <summary>
        /// Besides the HostAddress condition, a value that is present must also pass the
        /// email-format check.
        /// </summary>
        [RequiredIf("HostAddress")]
        [DataMember]
        [FieldDescription("EmailConfiguration_ReplyAddress_Description")]
        [PlaceHolder("EmailConfiguration_ReplyAddress_PlaceHolder")]
        [Display(Name = "EmailConfiguration_ReplyAddress_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [DisplayName("Reply Address")]
        [DataAnnotationsExtensions.EmailAttribute]
        [Description("The password required for authenticating and sending email via SMTP")]
        public string ReplyAddress { get; set; }

        [DataMember]
        [FieldDescription("EmailConfiguration_HostAddress_Description")]
        [PlaceHolder("EmailConfiguration_HostAddress_PlaceHolder")]
        [Display(Name = "EmailConfiguration_HostAddress_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [StringLength(255)]
        [DisplayName("SMTP Server")]
        [Description("The name of the SMTP server used for sending emails (eg: mail.ISPdomain.com)")]
        public string HostAddress { get; set; }
        
        /// <summary>
        /// An int cannot be absent, so an omitted port deserializes as 0, and the lower bound of 1
        /// then reports it.
        /// </summary>
        [DataMember]
        [FieldDescription("EmailConfiguration_HostPort_Description")]
        [PlaceHolder("EmailConfiguration_HostPort_PlaceHolder")]
        [Display(Name = "EmailConfiguration_HostPort_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [RequiredIf("HostAddress")]
        [Range(1, 65536)]
        [DisplayName("SMTP Port")]
        [Description("The port used to send emails via SMTP")]
        public int HostPort { get; set; }

        /// <summary>
        /// A bool cannot be absent, so an omitted value deserializes as false and any presence
        /// check sees a value.
        /// </summary>
        [DataMember]
        [FieldDescription("EmailConfiguration_EnableSSL_Description")]
        [PlaceHolder("EmailConfiguration_EnableSSL_PlaceHolder")]
        [Display(Name = "EmailConfiguration_EnableSSL_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [RequiredIf("HostAddress")]
        [DisplayName("Enable SSL")]
        [Description("Defines if SSL is required to send emails via SMTP")]
        public bool EnableSSL { get; set; }
        
        [DataMember]
        [FieldDescription("EmailConfiguration_SendTestEmail_Description")]
        [PlaceHolder("EmailConfiguration_SendTestEmail_PlaceHolder")]
        [Display(Name = "EmailConfiguration_SendTestEmail_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [RequiredIf("HostAddress")]
        [DisplayName("Send A Test Email")]
        [Description("Defines if a test email is sent upon succesful update of email settings")]
        public bool SendTestEmail { get; set; }
    }

    /// <summary>
    /// Returned by the email settings update and reports whether a test email was actually sent.
    /// </summary>
    public class UpdateEmailSettingsResponse
    {
        [Description("Was a test email sent")]
        public bool TestEmailSent { get; set; }
        /// <summary>
        /// By ServiceStack convention, a property with this name is filled with the error code and
        /// message when the request fails.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }
    #endregion
}
