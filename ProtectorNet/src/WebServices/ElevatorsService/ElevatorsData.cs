/*
 * Declares the ServiceStack request types for the elevator and floor endpoints. Each Route
 * attribute binds an HTTP verb and path to one class, and path placeholders such as {Id},
 * {ElevatorId} and {Permission} fill the properties with the same names. The two query classes
 * pass Permissions.Manage_Elevators to their paged base constructor, while the delete, find and
 * update classes take their members from generic base requests. The two add requests carry
 * data-annotation rules (required fields, length and range limits, forbidden characters) plus
 * resource keys that look up localized labels in Resources.ModelFieldDescriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.ComponentModel;
using ProtectorNet.Db.ModelBinder;

namespace ProtectorNet.WebServices.ElevatorsService
{
  

    #region Elevators Query
    /// <summary>
    /// Query to return paged results for floors
    /// </summary>
    [Route("/api/Floors", "GET")]
    [Route("/api/Floors/ByPrivilege/{Permission}", "GET")]
    public class QueryFloors : PermissionBasedGenericPagedRequest<Floor>
    {
        /// <summary>
        /// Nullable, so a request that omits it leaves null rather than 0, and a missing partition
        /// can be told apart from partition 0.
        /// </summary>
        public int? PartitionId { get; set; }
        
        /// <summary>
        /// The constructor passes Manage_Elevators as the default permission to the base. The
        /// ByPrivilege route's {Permission} segment needs a property of that name, and since none
        /// is declared here it has to come from the base.
        /// </summary>
        public QueryFloors() : base(Permissions.Manage_Elevators)
        {
          
        }
    }

    #endregion

    #region Elevators
    /// <summary>
    /// Same paged pattern and same default permission as QueryFloors, but without a partition
    /// filter.
    /// </summary>
    [Route("/api/Elevators", "GET")]
    [Route("/api/Elevators/ByPrivilege/{Permission}", "GET")]
    public class QueryElevators : PermissionBasedGenericPagedRequest<Elevator>
    {
      
        public QueryElevators() : base(Permissions.Manage_Elevators)
        {
          
        }
    }

    /// <summary>
    /// POST body for creating an elevator. Implementing IValidatableObject adds an object-level
    /// check that runs after the attribute rules on the properties below.
    /// </summary>
    [Route("/api/Elevators", "POST")]
    public class AddElevator :IValidatableObject
    {
        /// <summary>
        /// Needs 2 to 60 characters and none of the listed characters. For example "A1" passes, "A"
        /// fails the minimum length and "Lift#2" fails on '#'. The Display name is a resource key,
        /// not literal text.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("Elevator_Name_Description")]
        [PlaceHolder("Elevator_Name_PlaceHolder")]
        [Display(Name = "Elevator_Name_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Name { get; set; }

        /// <summary>
        /// Optional: StringLength accepts null, so only a supplied value is checked against the 255
        /// limit and the same forbidden character set as Name.
        /// </summary>
        [StringLength(255)]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("Elevator_Description_Description")]
        [PlaceHolder("Elevator_Description_PlaceHolder")]
        [Display(Name = "Elevator_Description_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the id of the parent panel to which this elevator runs under
        /// is related to
        /// </summary>
        [Required]
        [DisplayName("Parent Panel")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription("Elevator_ParentPanelId_Description")]
        [PlaceHolder("Elevator_ParentPanelId_PlaceHolder")]
        [Display(Name = "Elevator_ParentPanelId_Label",
           ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [Description("The unique Id of the parent panel this elevator connects to")]
        public int ParentPanelId { get; set; }

        /// <summary>
        /// Gets or sets the starting floor number
        /// </summary>
        [Required]
        [DisplayName("Starting Floor Number")]
        [DataMember]
        [Range(-55, 200)]
        [System.ComponentModel.DefaultValue(1)]
        [FieldDescription("Elevator_StartingFloorNumber_Description")]
        [PlaceHolder("Elevator_StartingFloorNumber_PlaceHolder")]
        [Display(Name = "Elevator_StartingFloorNumber_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [Description("Used to configure floors on an elevator. Determines the floor number to start at ")]
        public int StartingFloorNumber { get; set; }

        /// <summary>
        /// Range allows 0 to 255. DefaultValue(8) is metadata only and does not initialise the
        /// property, so an omitted value stays 0, which is still in range. Required cannot reject
        /// an int because it is never null. Going by its Description, a start of 1 with 8 floors
        /// gives floors 1 to 8.
        /// </summary>
        [Required]
        [DisplayName("Number Of Floors")]
        [DataMember]
        [Range(0, 255)]
        [FieldDescription("Elevator_NumberOfFloors_Description")]
        [PlaceHolder("Elevator_NumberOfFloors_PlaceHolder")]
        [Display(Name = "Elevator_NumberOfFloors_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [System.ComponentModel.DefaultValue(8)]
        [Description("Used to configure floors on an elevator. Determines the amount of floors on an elevator starting from the starting floor number")]
        public int NumberOfFloors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether buttons are sensing instead of floors
        /// </summary>
        [DataMember]
        [Required]
        [FieldDescription("Elevator_ButtonSensing_Description")]
        [PlaceHolder("Elevator_ButtonSensing_PlaceHolder")]
        [Display(Name = "Elevator_ButtonSensing_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [Description("Determines if button sensing or floor sensing is available on the elevator")]
        
        public bool ButtonSensing { get; set; }

      
        /// <summary>
        /// Returns a new, empty list, so object-level validation adds no errors and the outcome
        /// depends on the property attributes alone.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
    }


    /// <summary>
    /// The first route has no {Id} segment, so on that path the id must come from outside the path,
    /// such as the query string or body. The second route takes it from the URL.
    /// </summary>
    [Route("/api/Elevators", "DELETE")]
    [Route("/api/Elevators/{Id}", "DELETE")]
    public class DeleteElevator : GenericDeleteRequest
    {
        public DeleteElevator()
        {
        }
    }


    /// <summary>
    /// GET by id. The Id property and its lookup behaviour come from GenericFindRequest, since this
    /// class declares no members.
    /// </summary>
    [Route("/api/Elevators/{Id}", "GET")]
    public class FindElevator : GenericFindRequest
    {
        public FindElevator()
        {
        }
    }


    /// <summary>
    /// PUT by id. All payload members are inherited from GenericUpdateRequest.
    /// </summary>
    [Route("/api/Elevators/{Id}", "PUT")]
    public class UpdateElevator : GenericUpdateRequest
    {
        public UpdateElevator()
        {

        }
    }

    #endregion

    #region Elevators Floors
    /// <summary>
    /// Both ids come from the path: ElevatorId is declared here and Id is inherited. Required on an
    /// int never fails, so a 0 sent any other way passes validation.
    /// </summary>
    [Route("/api/Elevators/{ElevatorId}/Floors/{Id}", "DELETE")]
    public class DeleteFloor : GenericDeleteRequest
    {
        #region Method Parameters
        /// <summary>
        /// Gets or sets the id of the elevator
        /// </summary>
        [Required]
        public int ElevatorId { get; set; }
        #endregion
    }
    /// <summary>
    /// Same path shape as DeleteFloor, with PUT. ElevatorId names the owning elevator, and the
    /// inherited members carry the update.
    /// </summary>
    [Route("/api/Elevators/{ElevatorId}/Floors/{Id}", "PUT")]
    public class UpdateFloor : GenericUpdateRequest
    {
        #region Method Parameters
        /// <summary>
        /// Gets or sets the id of the elevator
        /// </summary>
        [Required]
        public int ElevatorId { get; set; }
        #endregion
    }

    /// <summary>
    /// Represents an add floor request
    /// </summary>
    [Route("/api/Elevators/{ElevatorId}/Floors", "POST")]
    public class AddFloor
    {
        #region Method Parameters
        /// <summary>
        /// Gets or sets the id of the elevator
        /// </summary>
        [Required]
        public int ElevatorId { get; set; }

        /// <summary>
        /// AddFloor does not implement IValidatableObject, so it relies only on attributes.
        /// FloorNumber further down uses the same -55 to 200 range as StartingFloorNumber, and its
        /// uniqueness per elevator is not checked by any attribute. This Name follows the same
        /// 2-to-60-character and forbidden-character rules as the elevator Name.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("Floor_Name_Description")]
        [PlaceHolder("Floor_Name_PlaceHolder")]
        [Display(Name = "Floor_Name_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [SupportsModelBinding]
        public string Name { get; set; }

        /// <summary>
        /// Optional like the elevator description: null passes, while a supplied value is limited
        /// to 255 characters without the listed characters.
        /// </summary>
        [StringLength(255)]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("Floor_Description_Description")]
        [PlaceHolder("Floor_Description_PlaceHolder")]
        [Display(Name = "Floor_Description_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [SupportsModelBinding]
        public string Description { get; set; }
        #endregion

        #region Floor Items
        /// <summary>
        /// Gets or sets the floor number which must be unique against the same elevator
        /// </summary>
        [Required]
        [Range(-55, 200)]
        [FieldDescription("Floor_FloorNumber_Description")]
        [PlaceHolder("Floor_FloorNumber_PlaceHolder")]
        [Display(Name = "Floor_FloorNumber_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [SupportsModelBinding]
        [DataMember]
        [Description("The floor number assigned to the floor. Must be unique per elevator")]
        public int FloorNumber { get; set; }

        /// <summary>
        /// Gets or sets the holiday time zone group
        /// </summary>
        [ForeignKey("HolidayTimeZoneGroup")]
        [DataMember]
        [Required]
        [Bindable(false)]
        [FieldDescription("Flor_HolidayTimeZoneGroupId_Description")]
        [PlaceHolder("Floor_HolidayTimeZoneGroupId_PlaceHolder")]
        [Display(Name = "Floor_HolidayTimeZoneGroupId_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [SupportsModelBinding]
        [Description("Id of floor holiday group this floor is assigned to")]
        public int HolidayTimeZoneGroupId { get; set; }

        /// <summary>
        /// Gets or sets the floor time zone
        /// </summary>
        [ForeignKey("FloorTimeZone")]
        [DataMember]
        [Required]
        [Bindable(false)]
        [FieldDescription("Floor_FloorTimeZoneId_Description")]
        [PlaceHolder("Floor_FloorTimeZoneId_PlaceHolder")]
        [Display(Name = "Floor_FloorTimeZoneId_Label",
          ResourceType = typeof(Resources.ModelFieldDescriptions))]
        [SupportsModelBinding]
        [Description("Id of floor time zone used by this floor")]
        public int FloorTimeZoneId { get; set; }
        #endregion
    }

    /// <summary>
    /// PUT on the reader sub-path of an elevator, where {Id} is the elevator's id. It declares no
    /// members of its own.
    /// </summary>
    [Route("/api/Elevators/{Id}/Reader", "PUT")]
    public class UpdateReader : GenericUpdateRequest
    {

    }

    /// <summary>
    /// DELETE on the same path as UpdateReader. It derives from GenericUpdateRequest, so it carries
    /// the same inherited members as the update request.
    /// </summary>
    [Route("/api/Elevators/{Id}/Reader", "DELETE")]
    public class DeleteReader : GenericUpdateRequest
    {

    }
    #endregion

}
