/*
 * PUT request that grants one Permissions value to an administrator in one partition. All three
 * values come from the route segments of the same names, and the response carries only a
 * ResponseStatus.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AdministratorService
{
    [Route("/api/Administrators/{AdministratorId}/AddPrivilege/{PartitionId}/{Permission}", "PUT")]
    [IgnoreLicenseRequestFilter] 
    public class AddPrivilege 
    {
        public int AdministratorId { get; set; }
        public Permissions Permission { get; set; }    
        public int PartitionId { get; set; }           

    }

    public class AddPrivilegeResponse
    {
        public ServiceStack.ServiceInterface.ServiceModel.ResponseStatus ResponseStatus { get; set; } 
    }
}
