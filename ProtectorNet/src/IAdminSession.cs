/*
 * Exposes an administrator session's ids, sysadmin flag, PartitionInfo list and name fields,
 * extending ITenantConfig; every member is settable.
 */
using System.Collections.Generic;

namespace ProtectorNet
{
    public interface IAdminSession : ITenantConfig
    {
        #region AdminInfo

        int AdministratorId { get; set; }
        int CustomerId { get; set; }
        bool IsSysAdmin { get; set; }
        List<PartitionInfo> Partitions { get; set; }

        #endregion

        #region AdminProfile

        string FullName { get; set; }
        string LastName { get; set; }
        string FirstName { get; set; }
        string UserName { get; set; }

        #endregion 
    }
}
