/*
 * Defines the trigger request types and a service that lists a customer's action plan triggers.
 * The add request is validated through data annotations and through IValidatableObject, which here
 * demands a StartTime for timer triggers. The list call builds one query that keeps the session
 * customer's triggers in accessible partitions, applies the optional filter and fetches the
 * partition, plan, site, user and device names. The rows are then mapped in memory to
 * TriggerResult, where StateName turns the stored state into enum names, before paging.
 */
using ProtectorNet.Db;
using ProtectorNet.Common.Data;
using ProtectorNet.Linking.Logging;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Resources;
using ProtectorNet.WebServices;
using ServiceStack.FluentValidation;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using EntityFramework.Extensions;

namespace ProtectorNet.WebServices.LinkingService
{
    [Route("/api/Triggers", "POST")]
    public class AddTriggerRequest : IValidatableObject
    {
        /// <summary>
        /// TriggerType decides which states enum StateName reads State with and, in the list call,
        /// which table DeviceId is looked up in.
        /// </summary>
        [Required]
        [EnumDataType(typeof(TriggerType))]
        [Display(Name = "Trigger_TriggerType_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Trigger_TriggerType_Description")]
        public TriggerType TriggerType { get; set; }

        [Required]
        [Description("Unique id of the associated partition")]
        public Int32 PartitionId { get; set; }

        [Required]
        [Description("Unique id of action plan to execute when trigger fires")]
        public Int32 ActionPlanId { get; set; }

        /// <summary>
        /// grouping of filters
        /// </summary>
        [Description("Unique id of site to filter trigger against")]
        public int? SiteId { get; set; }

        [Description("Unique id of device to filter trigger against")]
        public int? DeviceId { get; set; }

        [Description("Unique id of user to filter trigger against")]
        public int? UserId { get; set; }

        /// <summary>
        /// Flags Bit Attribute
        /// </summary>
        [Description("State(s) of trigger that causes trigger to fire")]
        public int State { get; set; }

        /// <summary>
        /// The format shows only the time of day on a 12-hour clock with AM or PM; for example,
        /// 14:05 displays as 02:05 PM.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:hh:mm tt}", ApplyFormatInEditMode = true)]
        [Display(Name = "Trigger_StartTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Trigger_StartTime_Description")]
        [PlaceHolder("Trigger_StartTime_PlaceHolder")]
        public DateTime? StartTime { get; set; }

        [DisplayFormat(DataFormatString = "{0:hh:mm tt}", ApplyFormatInEditMode = true)]
        [Display(Name = "Trigger_EndTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Trigger_EndTime_Description")]
        [PlaceHolder("Trigger_EndTime_PlaceHolder")]
        public DateTime? EndTime { get; set; }

        [Display(Name = "Trigger_AllowedDrift_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Trigger_AllowedDrift_Description")]
        [PlaceHolder("Trigger_AllowedDrift_PlaceHolder")]
        public int? AllowedDrift { get; set; }

        [EnumDataType(typeof(LogLevel))]
        [Display(Name = "Trigger_Logging_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Trigger_Logging_Description")]
        public LogLevel Logging { get; set; }

        [Display(Name = "Trigger_TimeZone_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Trigger_TimeZone_Description")]
        public string TimeZone { get; set; }

        [Description("Days of the week when the trigger will fire")]
        public DayOfWeekMultiSelection Days { get; set; }

        [Description("For Timed Triggers the repeat interval")]
        public int? Interval { get; set; }

        /// <summary>
        /// Returns an empty list when nothing is wrong. Timer is the only type with a rule here: a
        /// timer without StartTime gets one error tied to the StartTime member, while every other
        /// type passes whatever its times are.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            if (this.TriggerType == TriggerType.Timer)
            {
                if (!StartTime.HasValue)
                    result.Add(new ValidationResult("StartTime must be provided for timer triggers", new[] { "StartTime" }));
            }
            return result;
        }
    }

    [Route("/api/Triggers", "GET")]
    public class ListTriggerRequest : GenericPagedRequest<TriggerResult>
    {
    }

    /// <summary>
    /// Flat view of a trigger for the list call. Unset nullable ids arrive as 0 next to their
    /// names, and StateId keeps the raw state value while StateName gives its readable form.
    /// </summary>
    public class TriggerResult
    {
        public bool Disabled { get; set; }
        public int Id { get; set; }
        public TriggerType TriggerType { get; set; }
        public int PartitionId { get; set; }
        public string PartitionName { get; set; }
        public int ActionPlanId { get; set; }
        public string ActionPlanName { get; set; }
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int StateId { get; set; }
        public string StateName { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int AllowedDrift { get; set; }
        public LogLevel Logging { get; set; }

        //Timed and Window
        public DayOfWeekMultiSelection Days { get; set; }
    }

    [Route("/api/Triggers/{Id}", "GET")]
    public class FindTriggerRequest : GenericFindRequest
    {
    }

    [Route("/api/Triggers/{Id}", "PUT")]
    public class UpdateTriggerRequest : GenericUpdateRequest
    {
    }

    [Route("/api/Triggers", "DELETE")]
    [Route("/api/Triggers/{Id}", "DELETE")]
    public class DeleteTriggerRequest : GenericDeleteRequest
    {
    }

    /// <summary>
    /// Lists the action plan triggers; ActionPlanService finds, adds, updates and deletes them.
    /// </summary>
    [Authenticate]
    public class TriggerService : HCServiceBase
    {
        [ServiceMethodDescription("Query all action triggers")]
        [ServiceReturnType(typeof(GenericPagedResponse<TriggerResult>))]
        [RequiresSysAdmin]
        public object Get(ListTriggerRequest request)
        {
            IAdminSession session = AdminSession;
            // The name lookups run inside the database query. UserName is null when no user is
            // set, otherwise first and last name joined by a space. DeviceName picks its table by
            // trigger type and is null for any type without a branch, such as Timer, UserDb and
            // Login. ToList ends the database part, because StateName is a C# method the query
            // provider cannot translate. The mapping that follows runs in memory and sets SiteId,
            // DeviceId and UserId to 0 when they are unset.
            using (MainDatabaseContext ctx = new MainDatabaseContext(session, -1))
            {
                // DeviceId names a row of the set that the trigger type points at.
                var items =
                    ctx.ActionPlanTriggers.BindCustomer(session.CustomerId)
                       .FilterByPartitionAccess(session)
                       .OptionalFilter(request.Filter)
                       .Select(e => new
                       {
                           Trigger = e,
                           PartitionName = e.Partition.Name,
                           ActionPlanName = e.ActionPlan.Name,
                           SiteName = e.Site.Name,
                           UserName = e.UserId == null ? null : e.User.FirstName + " " + e.User.LastName,
                           DeviceName = e.TriggerType == TriggerType.Door ? ctx.AllDoors.Where(d => d.Id == e.DeviceId).Select(d => d.Name).FirstOrDefault()
                                      : e.TriggerType == TriggerType.Reader ? ctx.Readers.Where(d => d.Id == e.DeviceId).Select(d => d.Name).FirstOrDefault()
                                      : e.TriggerType == TriggerType.Floor ? ctx.Floors.Where(d => d.Id == e.DeviceId).Select(d => d.Name).FirstOrDefault()
                                      : e.TriggerType == TriggerType.Input ? ctx.InputConfigurationItems.Where(d => d.Id == e.DeviceId).Select(d => d.Name).FirstOrDefault()
                                      : e.TriggerType == TriggerType.Output ? ctx.RelayConfigurationItems.Where(d => d.Id == e.DeviceId).Select(d => d.Name).FirstOrDefault()
                                      : e.TriggerType == TriggerType.Panel ? ctx.Panels.Where(d => d.Id == e.DeviceId).Select(d => d.Name).FirstOrDefault()
                                      : null
                       })
                       .ToList()
                       .Select(a => new TriggerResult()
                       {
                           Disabled = a.Trigger.Disabled,
                           Id = a.Trigger.Id,
                           TriggerType = a.Trigger.TriggerType,
                           PartitionId = a.Trigger.PartitionId,
                           PartitionName = a.PartitionName,
                           ActionPlanId = a.Trigger.ActionPlanId,
                           ActionPlanName = a.ActionPlanName,
                           SiteId = a.Trigger.SiteId ?? 0,
                           SiteName = a.SiteName,
                           DeviceId = a.Trigger.DeviceId ?? 0,
                           DeviceName = a.DeviceName,
                           UserId = a.Trigger.UserId ?? 0,
                           UserName = a.UserName,
                           StateId = a.Trigger.State,
                           StateName = StateName(a.Trigger.TriggerType, a.Trigger.State),
                           StartTime = a.Trigger.StartTime,
                           EndTime = a.Trigger.EndTime,
                           AllowedDrift = a.Trigger.AllowedDrift,
                           Logging = a.Trigger.Logging,
                           Days = a.Trigger.Days
                       }).AsQueryable();

                // AsQueryable wraps the in-memory list, so the paging and sorting done by
                // DefaultPagedResponse, by default ascending on ActionPlanName, work over every
                // row that passed the filters rather than in SQL.
                return DefaultPagedResponse(items, request, new OrderByDefinition(OrderByDirection.Asc, "ActionPlanName"));
            }
        }

        /// <summary>
        /// The states set in state, named by the states enum of the trigger type; null for a type
        /// without states (Timer).
        /// </summary>
        private static string StateName(TriggerType triggerType, int state)
        {
            // Each listed type casts the stored int to its own states enum. Enum.ToString then
            // gives the member name, comma-separated names for a combination in a flags enum, or
            // the bare number when no name fits, such as 64 for a value with no matching member.
            switch (triggerType)
            {
                case TriggerType.Door:
                    return ((DoorTriggers)state).ToString();
                case TriggerType.Reader:
                    return ((ReaderTriggers)state).ToString();
                case TriggerType.Floor:
                    return ((FloorTriggers)state).ToString();
                case TriggerType.Input:
                    return ((InputTriggers)state).ToString();
                case TriggerType.Output:
                    return ((OutputTriggers)state).ToString();
                case TriggerType.Panel:
                    return ((PanelTriggers)state).ToString();
                // UserDb and Login get a state name here even though the list query gives them no
                // device name.
                case TriggerType.UserDb:
                    return ((UserDbTriggers)state).ToString();
                case TriggerType.Login:
                    return ((LoginTriggers)state).ToString();
                default:
                    return null;
            }
        }
    }
}
