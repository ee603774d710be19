/*
 * Request and response messages for searching LDAP groups, returning ADGroupInfo entries.
 */
using System.Collections.Generic;
using ProtectorNet.AD;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;
using ProtectorNet.WebServices.LDAPService;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using ProtectorNet.Db.ModelBinder;

#region Declarations

namespace ProtectorNet.WebServices.LDAPService
{
    #region Get Groups
    /// <summary>
    /// Filter and MaxResults bind from the query string. An omitted MaxResults becomes 0 because it
    /// is a non-nullable int, and an omitted Filter stays null.
    /// </summary>
    [Route("/api/LDAP/Groups", "GET")]
    public class LDAPGroupsRequest
    {
        /// <summary>
        /// ADSearchFilter
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// MaxResults
        /// </summary>
        public int MaxResults { get; set; }
        
    }

    /// <summary>
    /// Results holds one ADGroupInfo per group found; ResponseStatus carries error details on
    /// failure.
    /// </summary>
    public class LDAPGroupsResponse
    {
        /// <summary>
        /// Return Groups
        /// </summary>
        public List<ADGroupInfo> Results { get; set; }

        /// <summary>
        /// The response status
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion
}

#endregion
