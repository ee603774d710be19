/*
 * Defines the request and view-model contracts for configuring a customer through ServiceStack
 * routes. InitialConfiguration is posted to /api/Customer for first-time setup. It carries the
 * customer's name, the login account, dealer contact details, SMTP settings and the communication
 * server address, and InitialConfigurationResponse answers it. SystemSettingsViewModel holds the
 * editable system settings, including LDAP options. UpdateCustomerSettings is the PUT route, with
 * or without an Id in the path. Validation rules live entirely in the attributes, and the Display,
 * FieldDescription and PlaceHolder attributes hold resource keys rather than literal text.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ServiceStack.OrmLite;
using System.Configuration;
using System.Net.Http;
using System.Runtime.Serialization;
using DataAnnotationsExtensions;
using Newtonsoft.Json;
using ProtectorNet.AD;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Helpers;
using ServiceStack.Common.Web;

namespace ProtectorNet.WebServices.CustomerService
{
    /// <summary>
    /// Setup request accepted only by POST on /api/Customer. It is marked NotDocumented and
    /// IgnoreLicenseRequestFilter. It declares no members beyond properties and their two backing
    /// fields, so every rule a caller meets comes from the attributes below.
    /// </summary>
    [Route("/api/Customer", "POST")]
    [IgnoreLicenseRequestFilter]
    [NotDocumented]
    public class InitialConfiguration
    {
        /// <summary>
        /// Backs EmailHostPort and starts at 25, so a request that never sets the port still
        /// carries 25 rather than the int default of 0.
        /// </summary>
        private int emailPort = 25;

        /// <summary>
        /// Backing field for ServerAddress; the property reads and writes it unchanged, so it adds
        /// no trimming or normalising.
        /// </summary>
        private string serverAddress;

        /// <summary>
        /// Required. Its forbidden set blocks '@' and ',' but allows '(' , ')' and ':', the
        /// opposite of the FirstName and LastName sets.
        /// </summary>
        [DataMember]
        [Required]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("InitialConfiguration_Name_Description")]
        [PlaceHolder("InitialConfiguration_Name_PlaceHolder")]
        [Display(Name = "InitialConfiguration_Name_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Name { get; set; }

        /// <summary>
        /// Optional, with the same forbidden characters as Name and no length limit, so a null or
        /// empty value passes.
        /// </summary>
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("InitialConfiguration_Description_Description")]
        [PlaceHolder("InitialConfiguration_Description_PlaceHolder")]
        [Display(Name = "InitialConfiguration_Description_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Description { get; set; }

        /// <summary>
        /// Must be 2 to 64 characters. This set forbids parentheses and ':' but permits '@' and
        /// ',', so "Smith, Jr" passes here but would fail the Name rules.
        /// </summary>
        [DataMember]
        [StringLength(64, MinimumLength = 2)]
        [Required]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~' })]
        [FieldDescription("InitialConfiguration_FirstName_Description")]
        [PlaceHolder("InitialConfiguration_FirstName_PlaceHolder")]
        [Display(Name = "InitialConfiguration_FirstName_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string FirstName { get; set; }

        /// <summary>
        /// Same length and character rules as FirstName, so the two fields stay interchangeable for
        /// validation.
        /// </summary>
        [DataMember]
        [StringLength(64, MinimumLength = 2)]
        [Required]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~' })]
        [FieldDescription("InitialConfiguration_LastName_Description")]
        [PlaceHolder("InitialConfiguration_LastName_PlaceHolder")]
        [Display(Name = "InitialConfiguration_LastName_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string LastName { get; set; }

        /// <summary>
        /// Required but not marked DataMember, unlike its neighbours. No format rule is declared,
        /// so any non-empty string passes validation.
        /// </summary>
        [Required]
        [FieldDescription("InitialConfiguration_TimeZone_Description")]
        [PlaceHolder("InitialConfiguration_TimeZone_PlaceHolder")]
        [Display(Name = "InitialConfiguration_TimeZone_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string TimeZone { get; set; }

        [Required]
        [DataMember]
        [StringLength(255, MinimumLength = 5)]
        [Email]
        [FieldDescription("InitialConfiguration_Username_Description")]
        [PlaceHolder("InitialConfiguration_Username_PlaceHolder")]
        [Display(Name = "InitialConfiguration_Username_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Username { get; set; }

        /// <summary>
        /// Must be 6 to 16 characters and equal PasswordConfirmation; only '&lt;' and '&gt;' are
        /// barred. For example, "secret1" with a confirmation of "secret2" fails with the EqualTo
        /// message even though both lengths pass.
        /// </summary>
        [Required]
        [DataMember]
        [StringLength(16, MinimumLength = 6)]
        [EqualTo("PasswordConfirmation", OtherPropertyDisplayName = "Password Confirmation", ErrorMessage = "Password and Password Confirmation must match")]
        [FieldDescription("InitialConfiguration_Password_Description")]
        [PlaceHolder("InitialConfiguration_Password_PlaceHolder")]
        [Display(Name = "InitialConfiguration_Password_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [MayNotContainValidator(new[] { '<', '>' })]
        public string Password { get; set; }

        /// <summary>
        /// Carries its own length and character rules, so a short confirmation fails by itself and
        /// not only through the EqualTo check on Password.
        /// </summary>
        [Required]
        [DataMember]
        [StringLength(16, MinimumLength = 6)]
        [FieldDescription("InitialConfiguration_PasswordConfirmation_Description")]
        [PlaceHolder("InitialConfiguration_PasswordConfirmation_PlaceHolder")]
        [Display(Name = "InitialConfiguration_PasswordConfirmation_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [MayNotContainValidator(new[] { '<', '>' })]
        public string PasswordConfirmation { get; set; }

        // Dealer Detail
        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [DataMember]
        [FieldDescription("Customer_DealerName_Description")]
        [PlaceHolder("Customer_DealerName_PlaceHolder")]
        [Display(Name = "Customer_DealerName_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string DealerName { get; set; }

        /// <summary>
        /// Must be exactly 10 digits. "5551234567" passes, while "555-123-4567" fails both Digits
        /// and the length of 10. SystemSettingsViewModel accepts 7 to 11 digits instead.
        /// </summary>
        [Digits]
        [DataMember]
        [StringLength(10, MinimumLength = 10)]
        [FieldDescription("Customer_DealerPhoneNumber_Description")]
        [PlaceHolder("Customer_DealerPhoneNumber_PlaceHolder")]
        [Display(Name = "Customer_DealerPhoneNumber_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string DealerPhoneNumber { get; set; }

        /// <summary>
        /// Optional, but a non-empty value must be an email address of at most 255 characters.
        /// </summary>
        [DataMember]
        [StringLength(255)]
        [Email]
        [FieldDescription("Customer_DealerEmail_Description")]
        [PlaceHolder("Customer_DealerEmail_PlaceHolder")]
        [Display(Name = "Customer_DealerEmail_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string DealerEmail { get; set; }

        /// <summary>
        /// Only the length is checked; no URL format is enforced.
        /// </summary>
        [DataMember]
        [StringLength(255)]
        [FieldDescription("Customer_DealerWebsite_Description")]
        [PlaceHolder("Customer_DealerWebsite_PlaceHolder")]
        [Display(Name = "Customer_DealerWebsite_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string DealerWebsite { get; set; }

        // Email Settings:
        [DataMember]
        [FieldDescription("EmailConfiguration_Username_Description")]
        [PlaceHolder("EmailConfiguration_Username_PlaceHolder")]
        [Display(Name = "EmailConfiguration_Username_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string EmailUsername { get; set; }

        /// <summary>
        /// Up to 512 characters. Unlike SystemSettingsViewModel.Password, this property is marked
        /// DataMember.
        /// </summary>
        [StringLength(512)]
        [DataMember]
        [FieldDescription("EmailConfiguration_Password_Description")]
        [PlaceHolder("EmailConfiguration_Password_PlaceHolder")]
        [Display(Name = "EmailConfiguration_Password_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string EmailPassword { get; set; }

        /// <summary>
        /// Optional here, while the matching ReplyAddress in SystemSettingsViewModel is required.
        /// </summary>
        [Email]
        [DataMember]
        [DisplayName("Reply Address")]
        [FieldDescription("EmailConfiguration_ReplyAddress_Description")]
        [PlaceHolder("EmailConfiguration_ReplyAddress_PlaceHolder")]
        [Display(Name = "EmailConfiguration_ReplyAddress_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string EmailReplyAddress { get; set; }

        /// <summary>
        /// SMTP host of at most 255 characters; it is not required at setup.
        /// </summary>
        [StringLength(255)]
        [DataMember]
        [DisplayName("SMTP Server")]
        [FieldDescription("EmailConfiguration_HostAddress_Description")]
        [PlaceHolder("EmailConfiguration_HostAddress_PlaceHolder")]
        [Display(Name = "EmailConfiguration_HostAddress_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string EmailHostAddress { get; set; }

        /// <summary>
        /// Reads and writes emailPort, so the value stays 25 until a caller sets it; the Range
        /// attribute bounds it at 1 through 65536.
        /// </summary>
        [Range(1, 65536)]
        [DisplayName("SMTP Port")]
        [FieldDescription("EmailConfiguration_HostPort_Description")]
        [PlaceHolder("EmailConfiguration_HostPort_PlaceHolder")]
        [Display(Name = "EmailConfiguration_HostPort_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public int EmailHostPort { get { return emailPort; } set { emailPort = value; } }

        /// <summary>
        /// A bool can never be null, so Required has nothing to reject here; an omitted value
        /// arrives as false.
        /// </summary>
        [Required]
        [DisplayName("Enable SSL")]
        [FieldDescription("EmailConfiguration_EnableSSL_Description")]
        [PlaceHolder("EmailConfiguration_EnableSSL_PlaceHolder")]
        [Display(Name = "EmailConfiguration_EnableSSL_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public bool EmailEnableSSL { get; set; }

        // Communication Server Configuration
        [StringLength(64)]
        [DataMember]
        [Required]
        [Display(Name = "CommunicationServer_ServerAddress_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [PlaceHolder("CommunicationServer_ServerAddress_PlaceHolder")]
        [FieldDescription("CommunicationServer_ServerAddress_Description")]
        public string ServerAddress { get { return serverAddress; } set { serverAddress = value; } }

        /// <summary>
        /// No validation attributes; a request that omits this flag leaves it false.
        /// </summary>
        [DataMember]
        public bool SendTestEmail { get; set; }
    }

    /// <summary>
    /// Reply to InitialConfiguration. It holds only a ResponseStatus, which ServiceStack fills with
    /// error details when a request fails.
    /// </summary>
    public class InitialConfigurationResponse
    {
        /// <summary>
        /// Left null on success, so callers can treat a non-null value as the failure signal.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Carries the editable system settings. Because the class is a DataContract, data-contract
    /// serialization includes only DataMember properties. LDAPFQDN and LDAPPollingTime lack
    /// DataMember and Password is excluded explicitly, so all three are left out of serialized
    /// output.
    /// </summary>
    [DataContract]
    [IgnoreLicenseRequestFilter]
    public class SystemSettingsViewModel
    {
        /// <summary>
        /// Required on an int always passes, so an Id of 0 is not rejected by the attribute.
        /// </summary>
        [DataMember]
        [Required]
        public int Id { get; set; }

        /// <summary>
        /// Same required rule and forbidden characters as InitialConfiguration.Name.
        /// </summary>
        [DataMember]
        [Required]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("SystemSettings_Name_Description")]
        [PlaceHolder("SystemSettings_Name_PlaceHolder")]
        [Display(Name = "SystemSettings_Name_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Name { get; set; }

        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("SystemSettings_Description_Description")]
        [PlaceHolder("SystemSettings_Description_PlaceHolder")]
        [Display(Name = "SystemSettings_Description_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Description { get; set; }

        /// <summary>
        /// Required on a bool never fails, so a missing value reads as false.
        /// </summary>
        [DataMember]
        [Required]
        [FieldDescription("SystemSettings_SecureManualPin_Description")]
        [PlaceHolder("SystemSettings_SecureManualPin_PlaceHolder")]
        [Display(Name = "SystemSettings_SecureManualPin_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public bool SecureManualPin { get; set; }

        /// <summary>
        /// Optional, but a non-null value must be 2 to 30 characters; StringLength lets null
        /// through.
        /// </summary>
        [DataMember]
        [FieldDescription("SystemSettings_AccountNumber_Description")]
        [PlaceHolder("SystemSettings_AccountNumber_PlaceHolder")]
        [Display(Name = "SystemSettings_AccountNumber_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [StringLength(30, MinimumLength = 2)]
        public string AccountNumber { get; set; }

        /// <summary>
        /// Displayed and edited as year-month-day, because ApplyFormatInEditMode applies the format
        /// in edit fields as well as in read-only display.
        /// </summary>
        [FieldDescription("SystemSettings_OriginalInstallDate_Description")]
        [PlaceHolder("SystemSettings_OriginalInstallDate_PlaceHolder")]
        [Display(Name = "SystemSettings_OriginalInstallDate_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [DataMember]
        public DateTime OriginalInstallDate { get; set; }

        // Dealer Detail
        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [DataMember]
        [FieldDescription("Customer_DealerName_Description")]
        [PlaceHolder("Customer_DealerName_PlaceHolder")]
        [Display(Name = "Customer_DealerName_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string DealerName { get; set; }

        /// <summary>
        /// Must be 7 to 11 digits. "5551234" passes here but would fail the exact 10-digit rule in
        /// InitialConfiguration.
        /// </summary>
        [Digits]
        [DataMember]
        [StringLength(11, MinimumLength = 7)]
        [FieldDescription("Customer_DealerPhoneNumber_Description")]
        [PlaceHolder("Customer_DealerPhoneNumber_PlaceHolder")]
        [Display(Name = "Customer_DealerPhoneNumber_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string DealerPhoneNumber { get; set; }

        /// <summary>
        /// Optional, but a non-empty value must be an email address of at most 255 characters.
        /// </summary>
        [DataMember]
        [StringLength(255)]
        [Email]
        [FieldDescription("Customer_DealerEmail_Description")]
        [PlaceHolder("Customer_DealerEmail_PlaceHolder")]
        [Display(Name = "Customer_DealerEmail_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string DealerEmail { get; set; }

        /// <summary>
        /// Only the length is checked; no URL format is enforced.
        /// </summary>
        [DataMember]
        [StringLength(255)]
        [FieldDescription("Customer_DealerWebsite_Description")]
        [PlaceHolder("Customer_DealerWebsite_PlaceHolder")]
        [Display(Name = "Customer_DealerWebsite_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string DealerWebsite { get; set; }

        // Email Settings:
        [DataMember]
        [StringLength(255, MinimumLength = 2)]
        [FieldDescription("EmailConfiguration_Username_Description")]
        [PlaceHolder("EmailConfiguration_Username_PlaceHolder")]
        [Display(Name = "EmailConfiguration_Username_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Username { get; set; }

        /// <summary>
        /// Because it is never serialized, an instance rebuilt from a serialized payload always has
        /// Password null.
        /// </summary>
        [StringLength(512)]
        [IgnoreDataMember] //Do not try and serialize the password for security reasons
        [FieldDescription("EmailConfiguration_Password_Description")]
        [PlaceHolder("EmailConfiguration_Password_PlaceHolder")]
        [Display(Name = "EmailConfiguration_Password_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Password { get; set; }

        /// <summary>
        /// Required here and checked as an email address, though the same field is optional at
        /// setup.
        /// </summary>
        [Required]
        [Email]
        [DataMember]
        [DisplayName("Reply Address")]
        [FieldDescription("EmailConfiguration_ReplyAddress_Description")]
        [PlaceHolder("EmailConfiguration_ReplyAddress_PlaceHolder")]
        [Display(Name = "EmailConfiguration_ReplyAddress_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string ReplyAddress { get; set; }

        /// <summary>
        /// Required SMTP host of at most 255 characters.
        /// </summary>
        [Required]
        [StringLength(255)]
        [DataMember]
        [DisplayName("SMTP Server")]
        [FieldDescription("EmailConfiguration_HostAddress_Description")]
        [PlaceHolder("EmailConfiguration_HostAddress_PlaceHolder")]
        [Display(Name = "EmailConfiguration_HostAddress_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string HostAddress { get; set; }

        /// <summary>
        /// Has no default, so an unset value is 0, which the Range of 1 to 65536 rejects.
        /// </summary>
        [Required]
        [Range(1, 65536)]
        [DataMember]
        [DisplayName("SMTP Port")]
        [FieldDescription("EmailConfiguration_HostPort_Description")]
        [PlaceHolder("EmailConfiguration_HostPort_PlaceHolder")]
        [Display(Name = "EmailConfiguration_HostPort_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public int HostPort { get; set; }

        /// <summary>
        /// Required on a bool never fails; an unset value reads as false.
        /// </summary>
        [Required]
        [DataMember]
        [DisplayName("Enable SSL")]
        [FieldDescription("EmailConfiguration_EnableSSL_Description")]
        [PlaceHolder("EmailConfiguration_EnableSSL_PlaceHolder")]
        [Display(Name = "EmailConfiguration_EnableSSL_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public bool EnableSSL { get; set; }

        /// <summary>
        /// Same bool behaviour as EnableSSL: Required cannot fail, and the default is false.
        /// </summary>
        [Required]
        [DataMember]
        [DisplayName("Send A Test Email")]
        [FieldDescription("EmailConfiguration_SendTestEmail_Description")]
        [PlaceHolder("EmailConfiguration_SendTestEmail_PlaceHolder")]
        [Display(Name = "EmailConfiguration_SendTestEmail_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public bool SendTestEmail { get; set; }

        // Communication Server Configuration
        [StringLength(64)]
        [DataMember]
        [Required]
        [Display(Name = "CommunicationServer_ServerAddress_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [PlaceHolder("CommunicationServer_ServerAddress_PlaceHolder")]
        [FieldDescription("CommunicationServer_ServerAddress_Description")]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Limited to 1 through 65535; an unset value of 0 fails the range.
        /// </summary>
        [Range(1, 65535)]
        [DataMember]
        [Required]
        [Display(Name = "CommunicationServer_ServerPort_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [FieldDescription("CommunicationServer_ServerPort_Description")]
        [PlaceHolder("CommunicationServer_ServerPort_PlaceHolder")]
        public int ServerPort { get; set; }

        /// <summary>
        /// Its value decides whether the RequiredIf rule on LDAPAddress applies.
        /// </summary>
        [DataMember]
        [Required]
        [Display(Name = "Customer_EnableLDAP_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [FieldDescription("Customer_EnableLDAP_Description")]
        [SupportsModelBinding]
        public bool EnableLDAP { get; set; }

        /// <summary>
        /// Required only when EnableLDAP is true. With EnableLDAP false, a null address passes.
        /// </summary>
        [DataMember]
        [RequiredIf("EnableLDAP", true)]
        [Display(Name = "Customer_LDAPAddress_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [FieldDescription("Customer_LDAPAddress_Description")]
        [PlaceHolder("Customer_LDAPAddress_PlaceHolder")]
        [SupportsModelBinding]
        public string LDAPAddress { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not set the property, so a new instance holds
        /// false unless something reads the attribute.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [Required]
        [DefaultValue(true)]
        public bool NotifyDealerOfLicenseExpiry { get; set; }

        /// <summary>
        /// Same as NotifyDealerOfLicenseExpiry: the true default is metadata only, and a new
        /// instance starts false.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [Required]
        [DefaultValue(true)]
        public bool NotifySystemAdminOfLicenseExpiry { get; set; }

        /// <summary>
        /// Has no DataMember and no validation, so it is left out of data-contract serialization
        /// and any string is accepted.
        /// </summary>
        [SupportsModelBinding]
        [Description("FQDN")]
        public string LDAPFQDN { get; set; }

        /// <summary>
        /// Measured in minutes within 1 to 9999. The 600 default is metadata only, so a fresh
        /// instance holds 0 and fails the range until it is set.
        /// </summary>
        [Required]
        [SupportsModelBinding]
        [Description("Polling Time")]
        [DefaultValue(600)]
        [Range(1, 9999)]
        [UnitType(UnitTypes.Minutes, 1, 1)]
        public int LDAPPollingTime { get; set; }

        /// <summary>
        /// Nullable, so null skips the range check. A value of 0 or 65536 fails it.
        /// </summary>
        [SupportsModelBinding]
        [Description("Default Site Code")]
        [Range(1, 65535)]
        [DataMember]
        public int? DefaultSiteCode { get; set; }

        /// <summary>
        /// Marked IgnorePanelChange, as are the other LDAP sync and credential settings that
        /// follow.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public bool AllowLDAPAuthentication { get; set; }

        /// <summary>
        /// The true default is metadata only; the backing value starts false.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public bool AllowLDAPGroupSync { get; set; }

        /// <summary>
        /// Same default handling as AllowLDAPGroupSync.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public bool AllowLDAPCustomFieldSync { get; set; }

        /// <summary>
        /// When set to FixedSiteCode, this value triggers the RequiredIf rule on LDAPFixedSiteCode.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public LDAPCredentialMethod LDAPCredentialMethod { get; set; }

        /// <summary>
        /// Required only while LDAPCredentialMethod is FixedSiteCode, and otherwise may be null. A
        /// set value must lie in 1 to 65535, and the 33 default is metadata only.
        /// </summary>
        [DataMember]
        [RequiredIf("LDAPCredentialMethod", LDAPCredentialMethod.FixedSiteCode,
            ErrorMessage = "Site Code is required if using a fixed sitecode")]
        [DefaultValue(33)]
        [Range(1, 65535)]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public int? LDAPFixedSiteCode { get; set; }

        /// <summary>
        /// Must be 4 to 9. The default of 5 is metadata only, so an unset value of 0 fails the
        /// range.
        /// </summary>
        [DefaultValue(5)]
        [DataMember]
        [SupportsModelBinding]
        [IgnorePanelChange]
        [Range(4, 9)]
        public int LDAPAutoGeneratedPinSize { get; set; }
    }

    /// <summary>
    /// PUT request reachable both with an Id in the path and without one. It adds no members, so
    /// its body and handling come entirely from GenericUpdateRequest.
    /// </summary>
    [Route("/api/Customer/{Id}", "PUT")]
    [Route("/api/Customer", "PUT")]
    [IgnoreLicenseRequestFilter]
    public class UpdateCustomerSettings : GenericUpdateRequest
    {
    }
}
