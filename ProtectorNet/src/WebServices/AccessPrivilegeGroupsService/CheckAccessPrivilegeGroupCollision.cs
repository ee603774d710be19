/*
 * Carries a list of access privilege group ids, posted to the collision route, to be checked for
 * readers they share; the response returns the reader ids found along with a message.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    [Route("/api/AccessPrivilegeGroups/Collision", "POST")]
    public class CheckAccessPrivilegeGroupCollision : PermissionBasedGenericPagedRequest<AccessPrivilegeGroup>
    {
        /// <summary>
        /// Id of Access Privilege Groups
        /// </summary>
        [Required]
        [Description("Access privilege group Ids to check if readers collide")]
        public ICollection<int> AccessPrivilegeGroups { get; set; }

        /// <summary>
        /// Passes Manage_Users to the base request rather than Manage_Access_Privilege_Groups, the
        /// permission the group query routes use.
        /// </summary>
        public CheckAccessPrivilegeGroupCollision()
            : base(Permissions.Manage_Users)
        {
        }
    }
    public class CheckAccessPrivilegeGroupCollisionResponse
    {
        public ICollection<int> ReaderId { get;set; }
        public string Message { get; set; }
    }
}
