/*
 * Request and response messages for forcing an LDAP refresh.
 */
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
    #region Force LDAP referesh
    /// <summary>
    /// POST with no body fields; the post itself is the whole command.
    /// </summary>
    [Route("/api/LDAP/ForceRefresh", "POST")]
    public class LDAPForceRefreshRequest
    {

    }

    /// <summary>
    /// Only a ResponseStatus comes back, so success shows as the absence of error details.
    /// </summary>
    public class LDAPForceRefreshResponse
    {
        /// <summary>
        /// The response status
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion
}

#endregion
