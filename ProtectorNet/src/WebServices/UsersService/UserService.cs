/*
 * Defines the request and response shapes for the users part of the web API. Each request class is
 * bound by ServiceStack's Route attributes to an HTTP verb and URL, and route placeholders fill
 * the matching properties. Validation comes from data annotation attributes plus the
 * IValidatableObject methods on AddUser and ImportUsers; the batch import reuses AddUser for every
 * record and re-keys that record's errors. AddCardViewModel is the one card shape reused by the
 * add and remove credential requests, and CardComparer matches cards by site code and card number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.WebServices.PartitionsService;
using ProtectorNet.Resources;
using ProtectorNet.WebServices.UsersService;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.UsersService
{
    /// <summary>
    /// The {Id} segment of the URL fills the Id the request gets from its base class.
    /// </summary>
    [Route("/api/Users/{Id}", "GET")]
    public class FindUser : GenericFindRequest
    {
    }

    /// <summary>
    /// All four routes bind to this class. PartitionId and Permission are filled only when the
    /// matched route has those segments, so the plain /api/Users route leaves them unset.
    /// </summary>
    [Route("/api/Users", "GET")] 
    [Route("/api/Partitions/{PartitionId}/Users", "GET")] 
    [Route("/api/Users/ByPrivilege/{Permission}", "GET")]
    [Route("/api/Partitions/{PartitionId}/Users/ByPrivilege/{Permission}", "GET")]
    public class QueryUsers : PermissionBasedGenericPagedRequest<User>
    {
        [Description("Unique id of the partition to query users within. (Optional)")]
        public int? PartitionId { get; set; }
        public string CardNumber { get; set; }
        public string CustomField { get; set; }
        public string CustomValue { get; set; }

        /// <summary>
        /// Passes Permissions.Manage_Users to the base request; the credential and template queries
        /// below pass the same value.
        /// </summary>
        public QueryUsers() : base(Permissions.Manage_Users)
        {
        }
    }

    /// <summary>
    /// The {UserId} route segment fills UserId, and the result is paged as CredentialInfo items.
    /// </summary>
    [Route("/api/Users/{UserId}/Credentials", "GET")]
    public class QueryCredentials : PermissionBasedGenericPagedRequest<CredentialInfo>
    {
        [Description("Unique id of the user")]
        public int UserId { get; set; }

        public QueryCredentials() : base(Permissions.Manage_Users)
        {
        }
    }

    /// <summary>
    /// The credential record returned by the credential query and by AddCredentialResponse.
    /// </summary>
    public class CredentialInfo
    {
        /// <summary>
        /// With no explicit values, PinOnly is 0 and CardAndPin is 1.
        /// </summary>
        public enum CredentialType
        {
            PinOnly,
            CardAndPin
        }

        [Description("Type of credential")]
        public CredentialType Type { get; set; }

        [Description("Credential Card Number")]
        public int CardNumber { get; set; }

        [Description("Credential Pin Number")]
        public int PinNumber { get; set; }

        [Description("Credential Site Code")]
        public int SiteCode { get; set; }

        [Description("Is this credential disabled")]
        public bool Disabled { get; set; }

        [Description("Unique Credential Id")]
        public int Id { get; set; }
    }

    /// <summary>
    /// Id and ImageType come from the route, while the image itself arrives in the body as a base64
    /// string.
    /// </summary>
    [Route("/api/Users/{Id}/Images/{ImageType}", "POST")]
    public class AddUserImage
    {
        [Description("Unique id of the user")]
        public int Id { get; set; }

        [Description("Type of image")]
        public ProfileImageType ImageType { get; set; }

        [Description("Image base64 string")]
        public string ImageData { get; set; }

        [Description("Overwrite existing image toggle")]
        public bool OverwriteExisting { get; set; }
    }

    /// <summary>
    /// Sent back from the add image call with ResponseStatus and an ImageAdded string.
    /// </summary>
    public class AddUserImageResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Image base64 string")]
        public string ImageAdded { get; set; }
    }

    /// <summary>
    /// Same route as AddUserImage with the DELETE verb, so only the user and image type are needed
    /// to pick the image.
    /// </summary>
    [Route("/api/Users/{Id}/Images/{ImageType}", "DELETE")]
    public class RemoveUserImage
    {
        [Description("Unique id of the user")]
        public int Id { get; set; }

        [Description("Type of image")]
        public ProfileImageType ImageType { get; set; }
    }

    public class RemoveUserImageResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Image base64 string")]
        public string ImageRemoved { get; set; }
    }

    [Route("/api/Users/{Id}", "PUT")]
    public class UpdateUser : GenericUpdateRequest
    {
    }

    /// <summary>
    /// The {UserId} segment binds here. The {Id} segment names the credential being updated.
    /// </summary>
    [Route("/api/Users/{UserId}/Credentials/{Id}", "PUT")]
    public class UpdateCredential : GenericUpdateRequest
    {
        public int UserId { get; set; }
    }

    /// <summary>
    /// The route without {Id} also maps here, so a DELETE on /api/Users reaches this class with no
    /// id from the path.
    /// </summary>
    [Route("/api/Users", "DELETE")]
    [Route("/api/Users/{Id}", "DELETE")]
    [IgnoreLicenseRequestFilter]
    public class DeleteUser : GenericDeleteRequest
    {
    }

    /// <summary>
    /// Batch import, posted as a list of AddUser records.
    /// </summary>
    [Route("/api/Users/$batch", "POST")]
    public class ImportUsers : IValidatableObject
    {
        public ImportUsers()
        {
            // Starts with an empty list, so a body without UserRecords still validates and yields
            // no errors.
            UserRecords = new List<AddUser>();
        }

        [Description("User records to import")]
        public List<AddUser> UserRecords { get; set; }

        /// <summary>
        /// Checks every record with AddUser.Validate and gathers all errors into one list instead
        /// of stopping at the first bad record.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            foreach (var record in UserRecords)
            {
                // Calls only each record's own Validate method, so this loop reports the partition
                // and date checks from AddUser. Success entries are filtered out before they are
                // copied.
                var errors = record.Validate(validationContext)
                    .Where(a => a != ValidationResult.Success);
                foreach (var validationResult in errors)
                {
                    // Prefixes each member name with the record's RecordId and "::" so a client
                    // can tell which record failed. For example, RecordId "r7" and member
                    // "ExpiresOn" become "r7::ExpiresOn". A record with a null RecordId keeps the
                    // plain member names, and a partition error has no member names at all, so
                    // neither can be traced to its record.
                    results.Add(new ValidationResult(validationResult.ErrorMessage,
                        validationResult.MemberNames.Select(a => record.RecordId != null ? record.RecordId + "::" + a : a)))
                        ;
                }
            }
            

            return results;
        }
    }

    /// <summary>
    /// Both collections are created in the constructor, so a response with no results serializes
    /// empty collections rather than nulls.
    /// </summary>
    public class ImportUsersResponse
    {
        public ImportUsersResponse()
        {
            Successfull = new List<string>();
            Failed = new Dictionary<string, ValidationResult>();
        }

        public ResponseStatus ResponseStatus { get; set; }

        [Description("Records successfully imported")]
        public List<string> Successfull { get; set; }

        [Description("Records that failed import")]
        public Dictionary<string, ValidationResult> Failed { get; set; }
    }

    /// <summary>
    /// Single user creation. ImportUsers also uses this class as the shape of each imported record.
    /// </summary>
    [Route("/api/Users", "POST")]
    public class AddUser : IValidatableObject
    {
        /// <summary>
        /// Sets defaults before deserialization. CustomFields, Cards and AccessGroups start empty
        /// and UserSource starts as Local. Partitions gets no default, so it stays null unless the
        /// client sends it.
        /// </summary>
        public AddUser()
        {
            CustomFields = new List<CustomFieldViewModel>();
            Cards = new List<AddCardViewModel>();
            AccessGroups = new List<int>();
            UserSource = ObjectSource.Local;
        }

        /// <summary>
        /// Used only to label errors in ImportUsers.Validate. Single creation ignores it here.
        /// </summary>
        [Description("Unique id of the record used for user imports")]
        public string RecordId { get; set; }

        /// <summary>
        /// Required plus a StringLength minimum of 1 rejects a null or empty first name, and
        /// anything over 60 characters fails.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 1)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':',';', '\"', '~', ',')]
        [FieldDescription("User_FirstName_Description")]
        [PlaceHolder("User_FirstName_PlaceHolder")]
        [Display(Name = "User_FirstName_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public string FirstName { get; set; }

        [Required]
        [StringLength(60, MinimumLength = 1)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ',')]
        [FieldDescription("User_LastName_Description")]
        [PlaceHolder("User_LastName_PlaceHolder")]
        [Display(Name = "User_LastName_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public string LastName { get; set; }

        /// <summary>
        /// The display format shows only the date part as year-month-day, in edit mode as well.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription("User_StartedOn_Description")]
        [PlaceHolder("User_StartedOn_PlaceHolder")]
        [Display(Name = "User_StartedOn_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public DateTime? StartedOn { get; set; }

        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription("User_ExpiresOn_Description")]
        [PlaceHolder("User_ExpiresOn_PlaceHolder")]
        [Display(Name = "User_ExpiresOn_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public DateTime? ExpiresOn { get; set; }

        [DisplayName("Has Master Privilege")]
        [FieldDescription("User_IsMaster_Description")]
        [PlaceHolder("User_IsMaster_PlaceHolder")]
        [Display(Name = "User_IsMaster_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public bool IsMaster { get; set; }

        [DisplayName("Has Supervisor Privilege")]
        [FieldDescription("User_IsSupervisor_Description")]
        [PlaceHolder("User_IsSupervisor_PlaceHolder")]
        [Display(Name = "User_IsSupervisor_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public bool IsSupervisor { get; set; }

        [DisplayName("Has Security Privilege")]
        [FieldDescription("User_IsSecurity_Description")]
        [PlaceHolder("User_IsSecurity_PlaceHolder")]
        [Display(Name = "User_IsSecurity_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public bool IsSecurity { get; set; }

        [DisplayName("Enable First Card In")]
        [FieldDescription("User_FirstCardInEnabled_Description")]
        [PlaceHolder("User_FirstCardInEnabled_PlaceHolder")]
        [Display(Name = "User_FirstCardInEnabled_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public bool FirstCardInEnabled { get; set; }

        [DisplayName("Enable Handicap Opener")]
        [FieldDescription("User_HandicapOpener_Description")]
        [PlaceHolder("User_HandicapOpener_PlaceHolder")]
        [Display(Name = "User_HandicapOpener_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public bool HandicapOpener { get; set; }

        [DisplayName("Can Triple Swipe")]
        [FieldDescription("User_CanTripleSwipe_Description")]
        [PlaceHolder("User_CanTripleSwipe_PlaceHolder")]
        [Display(Name = "User_CanTripleSwipe_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public bool CanTripleSwipe { get; set; }

        /// <summary>
        /// DefaultValue(false) only describes the default. The property is false anyway because a
        /// bool starts false.
        /// </summary>
        [FieldDescription("User_CanDisengageEmergencyAlarm_Description")]
        [PlaceHolder("User_CanDisengageEmergencyAlarm_PlaceHolder")]
        [Display(Name = "User_CanDisengageEmergencyAlarm_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [DefaultValue(false)]
        public bool CanDisengageEmergencyAlarm { get; set; }

        [Required]
        [DisplayName("Security Level")]
        [FieldDescription("User_SecurityLevelId_Description")]
        [PlaceHolder("User_SecurityLevelId_PlaceHolder")]
        [Display(Name = "User_SecurityLevelId_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public int SecurityLevelId { get; set; }

        [Description("Associated custom fields and values")]
        public List<CustomFieldViewModel> CustomFields { get; set; }

        [Description("Associated user credentials")]
        public List<AddCardViewModel> Cards { get; set; }

        /// <summary>
        /// Required checks only for null. Because the constructor sets an empty list, a request
        /// that omits AccessGroups still passes.
        /// </summary>
        [Required]
        [Description("Associated access groups")]
        public List<int> AccessGroups { get; set; }
        
        /// <summary>
        /// Unlike AccessGroups, an omitted list stays null. Required catches a null list but not an
        /// empty one, so Validate also checks for zero entries.
        /// </summary>
        [Required]
        [Description("Associated partitions")]
        public List<int> Partitions { get; set; }

        [Description("Card holder image base64 string")]
        public string CardHolderImage { get; set; }

        [Description("Primary accessory image base64 string")]
        public string AccessoryImage1 { get; set; }

        [Description("Secondary accessory image base64 string")]
        public string AccessoryImage2 { get; set; }

        /// <summary>
        /// The constructor default is Local. A client value replaces it only when the field is
        /// sent.
        /// </summary>
        [Description("Source of the user. In most cases this should be Local or not set")]
        public ObjectSource UserSource { get; set; }

        [Description("Secondary Id that can be used by third party systems to associate users")]
        public string AlternateId1 { get; set; }

        [Description("Secondary Id that can be used by third party systems to associate users")]
        public string AlternateId2 { get; set; }
        
        /// <summary>
        /// Adds the cross-field rules that the attributes cannot express. It returns an empty list
        /// when both checks pass.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            if (Partitions == null || Partitions.Count == 0)
            {
                // This message has no member names, so it is not tied to a field and, inside
                // ImportUsers, gets no RecordId prefix.
                results.Add(new ValidationResult("Atleast one partition must be selected"));
            }
           
            // The order check runs only when both dates are set; either one alone is accepted.
            // Equal dates pass, because only a start strictly after expiry fails. For example, a
            // start one day after expiry adds the error on ExpiresOn.
            if (StartedOn.HasValue)
            {
                if (ExpiresOn.HasValue)
                {
                    if (StartedOn.Value > ExpiresOn.Value)
                    {
                        results.Add(new ValidationResult("Expiry Date Cannot Be Before Start Date", new[] {"ExpiresOn"}));
                    }
                }
            }

            return results;
        }
    }

    
    /// <summary>
    /// The card to remove is described by the inherited SiteCode, CardNumber and PinNumber, with
    /// the same ranges as when a card is added.
    /// </summary>
    [Route("/api/Users/{UserId}/Credentials", "DELETE")]
    [IgnoreLicenseRequestFilter]
    public class RemoveCredentialRequest : AddCardViewModel
    {
        [Required]
        [Description("Unique id of the associated user")]
        public int UserId { get; set; }
    }

    /// <summary>
    /// The target credential is picked by user, site code and card number, all from the route;
    /// DisableCredentialRequest uses the same three keys.
    /// </summary>
    [Route("/api/Users/{UserId}/Credentials/{SiteCode}/{CardNumber}/Enable", "POST")]
    public class EnableCredentialRequest
    {
        public int UserId { get; set; }
        public int SiteCode { get; set; }
        public int CardNumber { get; set; }
    }

    [Route("/api/Users/{UserId}/Credentials/{SiteCode}/{CardNumber}/Disable", "POST")]
    public class DisableCredentialRequest
    {
        public int UserId { get; set; }
        public int SiteCode { get; set; }
        public int CardNumber { get; set; }
    }

    /// <summary>
    /// Same shape as RemoveCredentialRequest, with the POST verb; the new card's values come from
    /// AddCardViewModel.
    /// </summary>
    [Route("/api/Users/{UserId}/Credentials", "POST")]
    public class AddCredentialRequest : AddCardViewModel
    {
        [Required]
        [Description("Unique id of the associated user")]
        public int UserId { get; set; }
    }

    public class AddCredentialResponse
    {
        [Description("Unique id of the associated user")]
        public int UserId { get; set; }
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Credential Info")]
        public CredentialInfo Credential { get; set; }
    }

    [Route("/api/Users/Templates", "GET")]
    public class QueryUserTemplates : PermissionBasedGenericPagedRequest<UserTemplate>
    {
        public QueryUserTemplates()
            : base(Permissions.Manage_Users)
        {
            
        }
    }

    /// <summary>
    /// Only Name is Required. This class has no Validate method, so date order and partitions are
    /// not checked here, and its lists stay null when omitted.
    /// </summary>
    [Route("/api/Users/Templates", "POST")]
    public class AddUserTemplate
    {
        [Required]
        [Description("Name of the user template")]
        public string Name { get; set; }

        public bool Global { get; set; }

        public DateTime? StartedOn { get; set; }

        public DateTime? ExpiresOn { get; set; }

        public int SecurityLevelId { get; set; }

        public bool IsMaster { get; set; }

        public bool IsSupervisor { get; set; }

        public bool FirstCardInEnabled { get; set; }

        public bool CanTripleSwipe { get; set; }

        public bool HandicapOpener { get; set; }

        public bool CanDisengageEmergencyAlarm { get; set; }

        public List<CustomFieldViewModel> CustomFields { get; set; }

        public List<int> Partitions { get; set; }

        public List<int> AccessGroups { get; set; }
    }

    [Route("/api/Users/Templates/{Id}", "DELETE")]
    public class DeleteUserTemplate
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Reuses every template field from AddUserTemplate and adds the Id bound from the route.
    /// </summary>
    [Route("/api/Users/Templates/{Id}", "PUT")]
    public class UpdateUserTemplate : AddUserTemplate
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Range checks run on the int values. SiteCode must fit in 0 to 65535 (UInt16.MaxValue), so
    /// 70000 fails. CardNumber must be at most 999999999, nine digits.
    /// </summary>
    public class AddCardViewModel
    {
        [Range(0, UInt16.MaxValue)]
        [Description("Credential Site Code")]
        [Required]
        public int SiteCode { get; set; }

        [Range(0, 999999999)]
        [Description("Credential Card Number")]
        [Required]
        public int CardNumber { get; set; }

        /// <summary>
        /// A null PinNumber passes, because Range treats null as valid. A supplied PIN must be from
        /// 1 to 999999999, so 0 fails.
        /// </summary>
        [Range(1, 999999999)]
        [Description("Credential Pin Number")]
        public int? PinNumber { get; set; }
    }

    /// <summary>
    /// Both name and value are required and capped at 60 characters.
    /// </summary>
    public class CustomFieldViewModel
    {
        [DataMember]
        [Required]
        [Description("Name of the custom field")]
        [StringLength(60)]
        public string Name { get; set; }

        [DataMember]
        [Required]
        [Description("Value of the custom field")]
        [StringLength(60)]
        public string Value { get; set; }
    }

    public class UserWrapper
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int CustomerId { get; set; }
    }

    /// <summary>
    /// Treats two cards as equal when both site code and card number match. PinNumber is ignored,
    /// so (site 1, card 100, PIN 5) equals (site 1, card 100, no PIN).
    /// </summary>
    public class CardComparer : IEqualityComparer<AddCardViewModel>
    {
        public bool Equals(AddCardViewModel x, AddCardViewModel y)
        {
            // Reads members of both arguments directly, so both must be non-null.
            return x.SiteCode == y.SiteCode && x.CardNumber == y.CardNumber;    
        }

        public int GetHashCode(AddCardViewModel obj)
        {
            return base.GetHashCode();
        }
    }

  

}
