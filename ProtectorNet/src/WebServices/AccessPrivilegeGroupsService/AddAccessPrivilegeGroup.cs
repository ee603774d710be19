using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using DataAnnotationsExtensions;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // AddAccessPrivilegeGroup
    //

    /// <summary>
    /// Request to add an access privilege group
    /// </summary>
    [Route("/api/AccessPrivilegeGroups", "POST")]
    public class AddAccessPrivilegeGroup : IValidatableObject
    {
        /// <summary>
        /// Type of group, local or external
        /// </summary>
        [Required]
        public ObjectSource GroupType { get; set; }

        /// <summary>
        /// Name of the access privilege group
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
        [FieldDescription("AccessPrivilegeGroup_Name_Description")]
        [PlaceHolder("AccessPrivilegeGroup_Name_PlaceHolder")]
        [Display(Name = "AccessPrivilegeGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Name of the access privilege group")]
        public string Name { get; set; }

        /// <summary>
        /// Description of the access privilege group
        /// </summary>
        [DataMember]
        [StringLength(255)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
        [FieldDescription("AccessPrivilegeGroup_Description_Description")]
        [PlaceHolder("AccessPrivilegeGroup_Description_PlaceHolder")]
        [Display(Name = "AccessPrivilegeGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Description of the access privilege group")]
        public string Description { get; set; }

        /// <summary>
        /// Unique Id of the associated holiday time zone group
        /// </summary>
        [DisplayName("Holiday Group")]
        [Required]
        [FieldDescription("AccessPrivilegeGroup_HolidayTimeZoneGroupId_Description")]
        [PlaceHolder("AccessPrivilegeGroup_HolidayTimeZoneGroupId_PlaceHolder")]
        [Display(Name = "AccessPrivilegeGroup_HolidayTimeZoneGroupId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Unique Id of the associated holiday time zone group")]
        public int HolidayTimeZoneGroupId { get; set; }

        /// <summary>
        /// Unique id of the partition to add the group to
        /// </summary>
        [Required]
        [Description("Unique id of the partition to add the group to")]
        public int PartitionId { get; set; }

        /// <summary>
        /// Reader configuration for readers associated with group
        /// </summary>
        [Description("Reader configuration for readers associated with group")]
        public List<ReaderAssignment> Readers { get; set; }

        /// <summary>
        /// Floor configuration for readers associated with group
        /// </summary>
        [Description("Floor configuration for readers associated with group")]
        public List<FloorAssignment> Floors { get; set; }

        /// <summary>
        /// Unique id of the users associated with the group
        /// </summary>
        [Description("Unique id of the users associated with the group")]
        public List<int> Users { get; set; }

        /// <summary>
        /// Identifies the directory group the new group is bound to; it has no data annotations, so
        /// it is only checked in Validate, and only when GroupType is LDAP.
        /// </summary>
        public Guid LDAPGroupId { get; set; }

        /// <summary>
        /// Path of the directory group; for LDAP groups Validate rejects a null or empty value, for
        /// local groups it is ignored.
        /// </summary>
        public string LDAPGroupPath { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so a request body that omits Readers, Floors or
        /// Users still gives the handler a list it can enumerate without a null check.
        /// </summary>
        public AddAccessPrivilegeGroup()
        {
            this.Readers = new List<ReaderAssignment>();
            this.Floors = new List<FloorAssignment>();
            this.Users = new List<int>();
        }

        /// <summary>
        /// Runs alongside the attribute checks and adds the cross-field rules the attributes cannot
        /// express: a directory group needs both a path and a non-empty id.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Every failure is collected rather than returned at the first one, so a caller
            // missing both fields learns of both in one response.
            var errors = new List<ValidationResult>();

            // Local groups skip these checks entirely, so stray LDAP values sent with a local
            // group are never rejected here.
            if (GroupType == ObjectSource.LDAP)
            {
                if (String.IsNullOrEmpty(LDAPGroupPath))
                {
                    errors.Add(new ValidationResult("Group Path is required for a ldap group", new[] { "LDAPGroupPath" }));
                }

                // A Guid is a value type and cannot be null; an omitted id deserializes to
                // Guid.Empty, which is why the check below compares against it.
                var groupId = LDAPGroupId;

                if(groupId == Guid.Empty)
                {
                    errors.Add(new ValidationResult("Group Id is required for a ldap group", new[] { "LDAPGroupId" }));
                }
            }

            // An empty list means the request passed these rules; a null return is never produced.
            return errors;
        }
    }

    /// <summary>
    /// Response containing the Id of the inserted access privilege group
    /// </summary>
    public class AddAccessPrivilegeGroupResponse : GenericAddResponse
    {
        /// <summary>
        /// Indicates if a refresh needs to occur on the added group
        /// </summary>
        public bool LDAPRefreshNeeded { get; set; }
    }
}
