/*
 * Defines the ServiceStack request and response DTOs for the administrator API: keep-alive echo,
 * partition and permission lists, notification settings, password changes, monitoring templates,
 * administrator lookup, paging, deletion, privilege removal and patch updates. Route attributes
 * bind URL paths and HTTP verbs to the request classes, and path segments such as {Id} fill the
 * properties of the same name. Most responses carry a ResponseStatus. Several response
 * constructors reshape database rows for display by grouping them, replacing underscores in
 * permission names with spaces, and sorting the results. Validation uses data annotation
 * attributes, plus an IValidatableObject check on AddMonitoringTemplate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Transactions;
using ProtectorNet.Db;
using DataAnnotationsExtensions;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ProtectorNet.Notifications;

namespace ProtectorNet.WebServices.AdministratorService
{
    [Route("/api/Keep-Alive", "GET,PUT,POST")]
    public class KeepAliveRequest
    {
        public String Echo { get; set; }
    }

    public class KeepAliveResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public String Echo { get; set; }
    }
    

    [Route("/api/Administrators/AvailablePartitions", "GET")]
    public class AvailablePartitions
    {
    }

    /// <summary>
    /// The response is itself the dictionary, so the int keys and string values are the payload,
    /// and ResponseStatus rides alongside them.
    /// </summary>
    public class AvailablePartitionsResponse : Dictionary<int, string>
    {
        public AvailablePartitionsResponse()
        {
        }

        /// <summary>
        /// Entries are copied one by one with Add. Because the source is a dictionary, its keys are
        /// already unique and Add cannot hit a duplicate.
        /// </summary>
        public AvailablePartitionsResponse(Dictionary<int, string> partitions)
        {
            foreach (var partition in partitions)
            {
                Add(partition.Key, partition.Value);
            }
        }

        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/Administrators/AvailablePermissions", "GET")]
    public class AvailablePermissions
    {
    }

    public class AvailablePermissionsResponse : List<PermissionCategoryInfo>
    {
        public AvailablePermissionsResponse()
        {
        }

        /// <summary>
        /// Rows are grouped by Category, and categories are sorted by name. Names are sorted after
        /// underscores become spaces. For example, Doors:{Lock_Door, Add_Door} and
        /// Users:{View_Users} give [Doors: "Add Door", "Lock Door"], [Users: "View Users"].
        /// </summary>
        public AvailablePermissionsResponse(IEnumerable<Db.AvailablePermission> permissions)
        {
            AddRange(
                permissions.GroupBy(a => a.Category).OrderBy(a => a.Key)
                    .Select(
                        c => new PermissionCategoryInfo()
                        {
                            Name = c.Key,
                            Permissions =
                                c.Select(a => a.Name.Replace('_', ' ')).OrderBy(a => a).ToList()
                        }));
        }

        public ResponseStatus ResponseStatus { get; set; }

    }


    /// <summary>
    /// NotificationTypeVal comes from the path segment. The three flags are bound from the rest of
    /// the request.
    /// </summary>
    [Route("/api/Administrators/Settings/{NotificationTypeVal}", "POST")]
    [NotDocumented]
    public class ChangeAdminNotificationSetting
    {
        [Description("Type of Notification")]
        [Required]
        public int NotificationTypeVal { get; set; }

        [Description("Should this notification be emailed")]
        [Required]
        public bool ShouldEmail { get; set; }

        [Description("Is this notification an alert")]
        [Required]
        public bool IsAlert { get; set; }

        [Description("Should live camera be displayed if available")]
        [Required]
        public bool LiveCamera { get; set; }

    }

    public class ChangeAdminNotificationSettingResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/Administrators/{Id}/ChangePassword", "PUT")]
    [DataContract]
    [IgnoreLicenseRequestFilter]
    [NotDocumented]
    public class ChangePassword
    {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The EqualTo check sits only on Password, so a mismatch is reported against Password.
        /// Both fields separately enforce the 6 to 16 character length and reject '&lt;' and
        /// '&gt;'.
        /// </summary>
        [Required]
        [DataMember]
        [StringLength(16, MinimumLength = 6)]
        [Display(Name = "Administrator_Password_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [EqualTo("PasswordConfirmation", OtherPropertyDisplayName = "Password Confirmation", ErrorMessage = "Password and Password Confirmation must match")]
        [FieldDescription("Administrator_Password_Description")]
        [PlaceHolder("Administrator_Password_PlaceHolder")]
        [MayNotContainValidator('<', '>')]
        public string Password { get; set; }

        [Required]
        [DataMember]
        [StringLength(16, MinimumLength = 6)]
        [Display(Name = "Password Confirmation")]
        [FieldDescription("Administrator_PasswordConfirmation_Description")]
        [PlaceHolder("Administrator_PasswordConfirmation_PlaceHolder")]
        [MayNotContainValidator('<', '>')]
        public string PasswordConfirmation { get; set; }
    }

    public class ChangePasswordResponse
    {
       public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/MonitoringTemplates", "POST")]
    [NotDocumented]
    public class AddMonitoringTemplate : IValidatableObject
    {
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        public List<MonitoringTemplateEntry> Entries { get; set; }

        /// <summary>
        /// Name is covered by its Required attribute, so this check only guards Entries. A null or
        /// empty list yields one error tied to the "Entries" member, and an empty result means the
        /// template is valid.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {

            var results = new List<ValidationResult>();

            if (Entries == null || Entries.Count == 0)
            {
                results.Add(new ValidationResult("Atleast one notification type must be specified", new[] { "Entries" }));
            }
            return results;
        }
    }

    /// <summary>
    /// The second route takes Id from the path. The first route has no {Id} segment, so Id must
    /// arrive outside the path.
    /// </summary>
    [Route("/api/Administrators", "DELETE")]
    [Route("/api/Administrators/{Id}", "DELETE")]
    [IgnoreLicenseRequestFilter]
    public class DeleteAdministrator
    {
        public int Id { get; set; }
    }

    public class DeleteAdministratorResponse
    {
        public int Id { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/MonitoringTemplates/{Id}", "DELETE")]
    [NotDocumented]
    public class DeleteMonitoringTemplate
    {
        public int Id { get; set; }
    }

    [Route("/api/Administrators/{Id}", "GET")]
    public class FindAdministrator
    {
        public int Id { get; set; }
    }

    [DataContract]
    public class FindAdministratorResponse
    {
        public FindAdministratorResponse()
        {
            
        }

        /// <summary>
        /// A null privileges argument becomes an empty list, giving an empty Privileges list. Rows
        /// are grouped by PartitionId, with partitions in first-seen order. For example,
        /// (1,"Edit_Doors"), (2,"View_Users"), (1,"Add_Doors") gives partition 1: ["Add Doors",
        /// "Edit Doors"] and partition 2: ["View Users"].
        /// </summary>
        public FindAdministratorResponse(Administrator administrator, List<AdministratorPartitionPrivilege> privileges = null)
        {
            Administrator = administrator;
            Privileges =
                (privileges ?? new List<AdministratorPartitionPrivilege>()).GroupBy(a => a.PartitionId)
                    .Select(
                        a => new PartitionPrivilege
                        {
                            PartitionId = a.Key,
                            Permissions = a.Select(c => c.AvailablePermissionId.Replace('_', ' ')).OrderBy(c => c).ToList()
                        }).ToList();
        }

       [DataMember]
       public Administrator Administrator { get; set; }

       [DataMember]
       public ResponseStatus ResponseStatus { get; set; }

       [DataMember]
       public List<PartitionPrivilege> Privileges { get; set; }
    }

    [Route("/api/Administrators/Settings", "GET")]
    [IgnoreLicenseRequestFilter]
    [NotDocumented]
    public class GetNotificationSettings
    {

    }

    public class GetNotificationSettingsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Notification Settings")]
        public Dictionary<string, List<NotificationSetting>> Settings { get; set; }

        public List<AdministratorMonitoringTemplate> MonitoringTemplates { get; set; }
    }

    /// <summary>
    /// Each entry pairs one notification type with its video and image display settings.
    /// AddMonitoringTemplate needs at least one of them.
    /// </summary>
    public class MonitoringTemplateEntry
    {
        public NotificationType NotificationType { get; set; }
        public MonitoringVideoSetting ShowVideo { get; set; }
        public MonitoringImageSetting ShowImage { get; set; }
    }

    /// <summary>
    /// Permissions here are display strings with spaces, as built by FindAdministratorResponse, not
    /// enum values.
    /// </summary>
    public class PartitionPrivilege
    {
        public int PartitionId { get; set; }

        public List<string> Permissions { get; set; }
    }

    /// <summary>
    /// Unlike PartitionPrivilege, this carries Permissions enum values rather than display strings.
    /// </summary>
    public class PartitionPrivileges
    {
        [Required]
        [Description("Unique id of the partition")]
        public int PartitionId { get; set; }

        [Description("Associated Permissions")]
        public List<Permissions> Permissions { get; set; }
    }

    public class PermissionCategoryInfo
    {
        /// <summary>
        /// Permissions starts as an empty list, so a freshly built instance never exposes null. The
        /// object initializer in AvailablePermissionsResponse replaces this list with the sorted
        /// names.
        /// </summary>
        public PermissionCategoryInfo()
        {
            Permissions = new List<string>();
        }

        public string Name { get; set; }
        public List<string> Permissions { get; set; }
    }

    [Route("/api/Administrators", "GET")]
    public class QueryAdministrators : GenericPagedRequest<Administrator>
    {
    }

    public class QueryAdministratorsResponse : IPagedResultSet<Administrator>
    {
        public QueryAdministratorsResponse()
        {
        }

        /// <summary>
        /// All three paging fields are copied from the source result set. Results is assigned by
        /// reference, so it is the same list object, not a copy, and ResponseStatus is left unset.
        /// </summary>
        public QueryAdministratorsResponse(IPagedResultSet<Administrator> results)
        {
            TotalRecords = results.TotalRecords;
            Results = results.Results;
            OrderedBy = results.OrderedBy;
        }

        public int TotalRecords { get; set; }
        public List<Administrator> Results { get; set; }
        public string OrderedBy { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// The Permission segment is bound to the Permissions enum, so the path value must convert to
    /// one of its members.
    /// </summary>
    [Route("/api/Administrators/{AdministratorId}/RemovePrivilege/{PartitionId}/{Permission}", "PUT")]
    [IgnoreLicenseRequestFilter]
    public class RemovePrivilege
    {
        public int AdministratorId { get; set; }
        public Permissions Permission { get; set; }
        public int PartitionId { get; set; }
    }

    public class RemovePrivilegeResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// The administrator is changed through a list of per-property updates, not a full replacement
    /// object. The matching response echoes the Id and reports a Changes count.
    /// </summary>
    [Route("/api/Administrators/{Id}", "PUT")]
    public class UpdateAdministrator : IPatchRequest
    {
        public PatchPropertyUpdate[] Properties { get; set; }
        public int Id { get; set; }
    }

    public class UpdateAdministratorResponse : IPatchResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public int Id { get; set; }

        public int Changes { get; set; }
    }

    /// <summary>
    /// Unlike AddMonitoringTemplate, this request has no Required attribute or Validate method, so
    /// an empty Name or Entries passes the checks shown here.
    /// </summary>
    [Route("/api/MonitoringTemplates/{Id}", "PUT")]
    [NotDocumented]
    public class UpdateMonitoringTemplate
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<MonitoringTemplateEntry> Entries { get; set; }
    }
}
