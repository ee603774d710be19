/*
 * Declares the request and response types for the action plan endpoints. Each Route attribute
 * binds a URL and HTTP verb to the type that ServiceStack fills from the incoming request. The add
 * request carries the data annotation rules checked before a plan is created, while list, find,
 * delete and update reuse the generic request base types.
 */
using DataAnnotationsExtensions;
using log4net;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.Linking.DocGenerator;
using ProtectorNet.Linking.Logging;
using ProtectorNet.Resources;
using ProtectorNet.WebServices;
using ServiceStack.FluentValidation;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using ProtectorNet.Common.Data;
using System.Data.SqlClient;
using System.Data.Entity.Validation;
using System.Transactions;

namespace ProtectorNet.WebServices.LinkingService
{
    [Route("/api/ActionPlans/ActionDefinitions", "GET")]
    public class ActionDefinitionRequest
    {
    }

    public class ActionDefinitionResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public List<ActionDefinition> Results { get; set; }
    }

    /// <summary>
    /// Both routes reach the same type. On the shorter route, LogLevel keeps the Info value set by
    /// the constructor unless a value is supplied some other way.
    /// </summary>
    [Route("/api/ActionPlans/{Id}/Exec", "POST")]
    [Route("/api/ActionPlans/{Id}/Exec/{LogLevel}", "POST")]
    public class ExecuteActionPlanRequest
    {
        public Linking.Logging.LogLevel LogLevel { get; set; }
        public int Id { get; set; }

        public ExecuteActionPlanRequest()
        {
            LogLevel = Linking.Logging.LogLevel.Info;
        }
    }

    public class ExecuteActionPlanResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/ActionPlans", "POST")]
    public class AddActionPlanRequest
    {
        [Required]
        [EnumDataType(typeof(ActionPlanType))]
        [Display(Name = "ActionPlan_PlanType_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("ActionPlan_PlanType_Description")]
        public ActionPlanType PlanType { get; set; }

        /// <summary>
        /// Name is required, at most 120 characters long, and may not contain any of the listed
        /// characters. Description shares the character rule but has no length limit and may be
        /// left out.
        /// </summary>
        [Required]
        [StringLength(120)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [Display(Name = "ActionPlan_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("ActionPlan_Name_Description")]
        public String Name { get; set; }

        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [Display(Name = "ActionPlan_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("ActionPlan_Description_Description")]
        public string Description { get; set; }

        /// <summary>
        /// Required is satisfied by any value of a non-nullable int or bool, so an omitted
        /// PartitionId or HighSecurity arrives as 0 or false rather than failing validation.
        /// </summary>
        [Required]
        [Display(Name = "ActionPlan_PartitionId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("ActionPlan_PartitionId_Description")]
        public Int32 PartitionId { get; set; }

        [Required]
        [Display(Name = "ActionPlan_HighSecurity_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("ActionPlan_HighSecurity_Description")]
        public bool HighSecurity { get; set; }
    }

    [Route("/api/ActionPlans", "GET")]
    public class ListActionPlanRequest : GenericPagedRequest<ActionPlan>
    {
    }

    [Route("/api/ActionPlans/{Id}", "GET")]
    public class FindActionPlanRequest : GenericFindRequest
    {
    }

    /// <summary>
    /// DELETE is accepted both at the collection path and with an Id segment.
    /// </summary>
    [Route("/api/ActionPlans", "DELETE")]
    [Route("/api/ActionPlans/{Id}", "DELETE")]
    public class DeleteActionPlanRequest : GenericDeleteRequest
    {
    }

    [Route("/api/ActionPlans/{Id}", "PUT")]
    public class UpdateActionPlanRequest : GenericUpdateRequest
    {
    }
}
