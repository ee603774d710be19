/*
 * Defines the ServiceStack request classes for the partition API, plus the shapes returned to
 * callers. Each Route attribute binds a URL and HTTP verb to a class, and path placeholders such
 * as {Id} and {UserId} fill the properties with the same names. The paging, find, delete and
 * update requests get their common parameters from generic base classes. AddPartition checks its
 * input through validation attributes, and the wrapper classes nest a partition's sites inside it.
 */
namespace ProtectorNet.WebServices.PartitionsService
{
    using ServiceStack.ServiceHost;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    [Route("/api/Users/{UserId}/Partitions", "GET")]
    public class QueryPartitionsByUser : PermissionBasedGenericPagedRequest<ProtectorNet.Db.Partition>
    {
        /// <summary>
        /// Passes Manage_Users to the permission-based base class, so every instance of this query
        /// carries that permission.
        /// </summary>
        public QueryPartitionsByUser()
            :base(ProtectorNet.Db.Permissions.Manage_Users)
        {
        }
        [Required, Description("Unique id of the user")]
        public int UserId { get; set; }
    }

    /// <summary>
    /// Uses the same path as AddUserAssignment, and only the HTTP verb decides between removing and
    /// adding the assignment.
    /// </summary>
    [Route("/api/Partitions/{Id}/Users/{UserId}", "DELETE")]
    public class RemoveUserAssignment
    {
        [Required, Description("Unique id of the partition")]
        public int Id { get; set; }
        [Required, Description("Unique id of the user")]
        public int UserId { get; set; }
    }

    [Route("/api/Partitions/{Id}/Users/{UserId}", "PUT")]
    public class AddUserAssignment
    {
        [Required, Description("Unique id of the partition")]
        public int Id { get; set; }
        [Required, Description("Unique id of the user")]
        public int UserId { get; set; }
    }

    /// <summary>
    /// The Permission path segment is bound to the Permissions enum, which selects the privilege
    /// the partitions are filtered by.
    /// </summary>
    [Route("/api/Partitions/ByPrivilege/{Permission}", "GET")]
    public class QueryPartitionsByPrivilege : GenericPagedRequest<ProtectorNet.Db.Partition>
    {
        [Description("Requested Permission")]
        public ProtectorNet.Db.Permissions Permission { get; set; }
    }

    /// <summary>
    /// This is the only request in the file marked with IgnoreLicenseRequestFilter.
    /// </summary>
    [Route("/api/Partitions", "GET"), IgnoreLicenseRequestFilter]
    public class QueryPartitions : GenericPagedRequest<ProtectorNet.Db.Partition>
    { }

    [Route("/api/Partitions/{Id}", "GET")]
    public class FindPartition : GenericFindRequest
    { }

    /// <summary>
    /// Has two routes, so a DELETE without an Id segment must take its Id from the query string or
    /// body instead.
    /// </summary>
    [Route("/api/Partitions", "DELETE"), Route("/api/Partitions/{Id}", "DELETE")]
    public class DeletePartition : GenericDeleteRequest
    { }

    [Route("/api/Partitions/{Id}", "PUT")]
    public class UpdatePartitions : GenericUpdateRequest
    { }

    [Route("/api/Partitions", "POST")]
    public class AddPartition
    {
        public AddPartition()
        {
            // ServiceStack creates the object and then fills only the fields the request supplies,
            // so an omitted EnableAutoUpdate stays true.
            EnableAutoUpdate = true;
        }

        /// <summary>
        /// Name must be 4 to 255 characters and contain none of the listed characters. For example,
        /// "Main" passes and "Lab#1" fails on '#'.
        /// </summary>
        [Required]
        [ProtectorNet.Db.Validators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [StringLength(255, MinimumLength = 4)]
        [ProtectorNet.Common.Data.FieldDescription("Partition_Name_Description")]
        [ProtectorNet.Common.Data.PlaceHolder("Partition_Name_PlaceHolder")]
        [Display(Name = "Partition_Name_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        public string Name { get; set; }

        /// <summary>
        /// Description is optional and blocks the same characters. StringLength treats null as
        /// valid, and it sets no minimum here.
        /// </summary>
        [ProtectorNet.Db.Validators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [StringLength(255)]
        [ProtectorNet.Common.Data.FieldDescription("Partition_Description_Description")]
        [ProtectorNet.Common.Data.PlaceHolder("Partition_Description_PlaceHolder")]
        [Display(Name = "Partition_Description_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        public string Description { get; set; }

        public bool EnableAutoUpdate { get; set; }
    }

    #region Responses

    public class PartitionWrapper
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<PartitionSiteWrapper> Sites { get; set; }
    }

    public class PartitionSiteWrapper
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    #endregion
}
