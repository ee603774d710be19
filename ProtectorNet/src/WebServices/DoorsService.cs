/*
 * Request and response types for the doors web API, each tied by ServiceStack Route attributes to
 * an HTTP verb and path. ServiceStack fills each request from route placeholders, the query string
 * or the body by matching property names. Lookups, listings, updates and deletes reuse generic
 * request bases, while the add requests declare their own fields. Data-annotation and custom
 * attributes on those fields set validation limits and form labels from resource keys. AddDoor
 * also implements IValidatableObject to check one rule that spans two properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using ServiceStack;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.Security.Cryptography;
using ProtectorNet.Db;
using ProtectorNet;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Common.Data;
using System.Collections;
using ProtectorNet.Resources;
using log4net;
using ProtectorNet.Db.Validators;

namespace ProtectorNet.WebServices
{
    namespace DoorsService
    {
        /// <summary>
        /// The {Id} placeholder is bound to the property of the same name on the request, so GET
        /// /api/Doors/12 asks for the door with Id 12.
        /// </summary>
        [Route("/api/Doors/{Id}", "GET")]
        public class FindDoor : GenericFindRequest { }

        /// <summary>
        /// Three routes share one request type: the plain list, the list under one panel (PanelId
        /// from the path), and the list by a Permission given in the path.
        /// </summary>
        [Route("/api/Doors", "GET")]
        [Route("/api/Panels/{PanelId}/Doors", "GET")]
        [Route("/api/Doors/ByPrivilege/{Permission}", "GET")]
        public class QueryDoors : PermissionBasedGenericPagedRequest<DoorBase>
        {
            /// <summary>
            /// Null when neither the route nor the query string supplies a panel id.
            /// </summary>
            public int? PanelId { get; set; }
            public int? PartitionId { get; set; }
            public DoorType? DoorType { get; set; }
            /// <summary>
            /// Manage_Doors goes to the permission-aware base constructor, so a plain listing is
            /// built around that permission.
            /// </summary>
            public QueryDoors() : base(Permissions.Manage_Doors)
            {
                // The constructor runs before ServiceStack binds the request, so a door type sent
                // by the caller replaces this All default.
                DoorType = ProtectorNet.DoorType.All;
            }
        }

        /// <summary>
        /// The second route takes both the reader source and the permission from the path; the
        /// first uses only the query string and defaults.
        /// </summary>
        [Route("/api/Readers", "GET")]
        [Route("/api/{ReaderSource}/Readers/{Permission}", "GET")]
        public class QueryReaders : PermissionBasedGenericPagedRequest<Reader>
        {
            public int? PartitionId { get; set; }
            public ReaderSourceType ReaderSource { get; set; }

            public QueryReaders() : base(Permissions.Manage_Doors)
            {
                // Both flags are set, so with no source given the value is Doors | Elevators,
                // which is 3.
                ReaderSource = ReaderSourceType.Doors | ReaderSourceType.Elevators;
            }

            /// <summary>
            /// The members are distinct bits so they can be combined: 1 for door readers, 2 for
            /// elevator readers, 3 for both.
            /// </summary>
            [Flags]
            public enum ReaderSourceType
            {
                Doors = 1,
                Elevators = 2,
            }
        }

        [Route("/api/Doors/{Id}", "PUT")]
        public class UpdateDoor : GenericUpdateRequest { }

        /// <summary>
        /// Both paths bind to this one type, and it has no field of its own that records which of
        /// the two paths was called.
        /// </summary>
        [Route("/api/Doors/{Id}/InsideReader", "PUT")]
        [Route("/api/Doors/{Id}/OutsideReader", "PUT")]
        public class UpdateReader : GenericUpdateRequest { }

        /// <summary>
        /// As with updates, the inside and outside paths share one type and the same bound members.
        /// </summary>
        [Route("/api/Doors/{Id}/InsideReader", "DELETE")]
        [Route("/api/Doors/{Id}/OutsideReader", "DELETE")]
        public class DeleteReader : GenericUpdateRequest { }

        /// <summary>
        /// Carries no parameters; the whole request is the route itself.
        /// </summary>
        [Route("/api/Doors/SpecialActionCodes", "GET")]
        [NotDocumented]
        public class QuerySpecialActionCodes { }

        /// <summary>
        /// Creates a door from an input; its Name and Description carry the same limits as on
        /// AddDoor.
        /// </summary>
        [Route("/api/UnmanagedDoor", "POST")]
        public class AddUnmanagedDoor
        {
            /// <summary>
            /// Name must be 2 to 60 characters and free of every listed character: "Lobby" passes,
            /// "A" fails the length check and "Door#1" fails the character check.
            /// </summary>
            [Required]
            [StringLength(60, MinimumLength = 2)]
            [PlaceHolder("Door_Name_PlaceHolder")]
            [Display(Name = "Door_Name_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Door_Name_Description")]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [DataMember]
            public string Name { get; set; }

            /// <summary>
            /// Optional, but when sent it may hold at most 255 characters and none of the excluded
            /// characters.
            /// </summary>
            [StringLength(255)]
            [PlaceHolder("Door_Description_PlaceHolder")]
            [Display(Name = "Door_Description_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Door_Description_Description")]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [DataMember]
            public string Description { get; set; }

            [Required]
            [DataMember]
            public int InputId { get; set; }
        }

        #region Add Door
        /// <summary>
        /// Validation runs at two levels: attributes check each property on its own, and Validate
        /// below checks that the two reader ports differ.
        /// </summary>
        [Route("/api/Doors", "POST")]
        public class AddDoor : IValidatableObject, IAddDoor
        {
            [Required]
            [StringLength(60, MinimumLength = 2)]
            [PlaceHolder("Door_Name_PlaceHolder")]
            [Display(Name = "Door_Name_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Door_Name_Description")]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [DataMember]
            public string Name { get; set; }

            [StringLength(255)]
            [PlaceHolder("Door_Description_PlaceHolder")]
            [Display(Name = "Door_Description_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Door_Description_Description")]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [DataMember]
            public string Description { get; set; }

            /// <summary>
            /// Nullable so that [Required] can reject a missing value; Range allows ports 0 through
            /// 7, which is eight positions.
            /// </summary>
            [Required]
            [Description("The Physical location this door connects on the panel")]
            [PlaceHolder("Door_IndexOnPanel_PlaceHolder")]
            [Display(Name = "Door_IndexOnPanel_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [Range(0, 7, ErrorMessage = "Panel Location is Invalid")]
            [FieldDescription("Door_IndexOnPanel_Description")]
            [Bindable(false)]
            [DisplayName("Door Port")]
            [DataMember]
            public int? IndexOnPanel { get; set; }

            /// <summary>
            /// The inside reader is always required, unlike the outside reader, whose fields depend
            /// on OutsideReaderEnabled.
            /// </summary>
            [Required]
            [StringLength(60, MinimumLength = 2)]
            [Description("Unique name of the inside reader")]
            [PlaceHolder("Reader_Name_PlaceHolder")]
            [Display(Name = "Reader_Name_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Reader_Name_Description")]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [DataMember]
            [DisplayName("Name")]
            public string InsideReaderName { get; set; }

            [StringLength(255)]
            [PlaceHolder("Reader_Description_PlaceHolder")]
            [Display(Name = "Reader_Description_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Reader_Description_Description")]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [DataMember]
            [DisplayName("Description")]
            public string InsideReaderDescription { get; set; }

            /// <summary>
            /// Optional, but a value sent must fall in 0 to 7; Validate compares it with the
            /// outside reader's port.
            /// </summary>
            [Description("The reader port this reader physically connects to on the panel")]
            [PlaceHolder("Reader_IndexOnPanel_PlaceHolder")]
            [Display(Name = "Reader_IndexOnPanel_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Reader_IndexOnPanel_Description")]
            [Bindable(false)]
            [Range(0, 7)]
            [DisplayName("Reader Port")]
            [DataMember]
            public int? InsideReaderIndexOnPanel { get; set; }

            /// <summary>
            /// Switches the RequiredIf checks on the outside reader's name and port below.
            /// </summary>
            [Description("Value indicating whether outside reader is enabled")]
            public bool OutsideReaderEnabled { get; set; }

            /// <summary>
            /// Tied by RequiredIf to OutsideReaderEnabled being true; the length and character
            /// limits still apply to any value that is sent.
            /// </summary>
            [RequiredIf("OutsideReaderEnabled", true)]
            [StringLength(60, MinimumLength = 2)]
            [Description("Unique name of the outside reader")]
            [PlaceHolder("Reader_Name_PlaceHolder")]
            [Display(Name = "Reader_Name_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Reader_Name_Description")]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [DataMember]
            [DisplayName("Name")]
            public string OutsideReaderName { get; set; }

            [StringLength(255)]
            [PlaceHolder("Reader_Description_PlaceHolder")]
            [Display(Name = "Reader_Description_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Reader_Description_Description")]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [DataMember]
            [DisplayName("Description")]
            public string OutsideReaderDescription { get; set; }

            /// <summary>
            /// Same 0 to 7 range as the inside reader port, and tied to OutsideReaderEnabled by
            /// RequiredIf.
            /// </summary>
            [Description("The reader port this reader physically connects to on the panel")]
            [PlaceHolder("Reader_IndexOnPanel_PlaceHolder")]
            [Display(Name = "Reader_IndexOnPanel_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Reader_IndexOnPanel_Description")]
            [Bindable(false)]
            [RequiredIf("OutsideReaderEnabled", true)]
            [Range(0, 7)]
            [DisplayName("Reader Port")]
            [DataMember]
            public int? OutsideReaderIndexOnPanel { get; set; }

            /// <summary>
            /// Non-nullable, so a request that leaves it out still binds as 0 rather than null.
            /// </summary>
            [Required]
            [Description("The unique Id of the parent panel this door connects to")]
            [PlaceHolder("Door_ParentPanelId_PlaceHolder")]
            [Display(Name = "Door_ParentPanelId_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Door_ParentPanelId_Description")]
            [Bindable(false)]
            [DisplayName("Parent Panel")]
            [DataMember]
            public int ParentPanelId { get; set; }

            /// <summary>
            /// The byte type already confines the value to 0 through 255, so the Range attribute
            /// adds no further limit.
            /// </summary>
            [Description("Aperio only. EAC address provided by Aperio software")]
            [PlaceHolder("Door_AperioAddress_PlaceHolder")]
            [Display(Name = "Door_AperioAddress_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Door_AperioAddress_Description")]
            [Range(0, 255)]
            [DefaultValue(null)]
            [DataMember]
            public byte AperioAddress { get; set; }

            [Required]
            [Description("Id of door time zone used by this door")]
            [PlaceHolder("Door_DoorTimeZoneId_PlaceHolder")]
            [Display(Name = "Door_DoorTimeZoneId_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Door_DoorTimeZoneId_Description")]
            [DisplayName("Door TimeZone")]
            [DataMember]
            public int DoorTimeZoneId { get; set; }

            [Required]
            [Description("Id of door holiday group this door is assigned to")]
            [PlaceHolder("Door_HolidayTimeZoneGroupId_PlaceHolder")]
            [Display(Name = "Door_HolidayTimeZoneGroupId_Label",
                ResourceType = typeof(ModelFieldDescriptions))]
            [FieldDescription("Door_HolidayTimeZoneGroupId_Description")]
            [DisplayName("Holiday Group")]
            [DataMember]
            public int HolidayTimeZoneGroupId { get; set; }

            /// <summary>
            /// Returns an empty list when the ports are fine, and one error when both readers name
            /// the same port.
            /// </summary>
            public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
            {
                var errors = new List<ValidationResult>();
                // The comparison uses lifted nullable equality and ignores OutsideReaderEnabled:
                // inside 2 and outside 2 gives an error; inside 2 and outside null gives no error,
                // since null == 2 is false; a null inside port skips the check.
                if (InsideReaderIndexOnPanel != null 
                    && OutsideReaderIndexOnPanel == InsideReaderIndexOnPanel)
                {
                    errors.Add(new ValidationResult("The first and second readers cannot be assigned to the same port"));
                }
                // An empty sequence counts as success to the data-annotations validator.
                return errors;
            }
        }
        #endregion Add Door

        #region Delete Door
        /// <summary>
        /// The path without {Id} leaves the door to be named by fields from the query string or
        /// body bound to the generic delete request.
        /// </summary>
        [Route("/api/Doors", "DELETE")]
        [Route("/api/Doors/{Id}", "DELETE")]
        public class DeleteDoor : GenericDeleteRequest { }
        #endregion Delete Door

        /// <summary>
        /// Date is optional and is bound from the query string, as in
        /// /api/Doors/5/TimeSpan?Date=...
        /// </summary>
        [Route("/api/Doors/{Id}/TimeSpan", "GET")]
        public class GetDoorTimespan : GenericFindRequest
        {
            public DateTime? Date { get; set; }
        }

        /// <summary>
        /// Describes the schedule found for the door, giving its type, name, description and id,
        /// its start and end times, and the door time zone mode.
        /// </summary>
        public class GetDoorTimespanResponse
        {
            public string ScheduleType { get; set; }
            public string ScheduleName { get; set; }
            public string ScheduleDescription { get; set; }
            public int ScheduleId { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            /// <summary>
            /// A DoorTimeZoneMode value that goes with the StartTime to EndTime window.
            /// </summary>
            public DoorTimeZoneMode Mode { get; set; }
        }
    }
}
