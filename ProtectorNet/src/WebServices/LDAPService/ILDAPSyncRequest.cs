/*
 * Request and response messages for forcing an LDAP sync.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using ProtectorNet.WebServices.LDAPService;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using ProtectorNet.AD;


#region LDAP Service Messages

namespace ProtectorNet.WebServices.LDAPService
{
    #region Force LDAP sync
    /// <summary>
    /// POST with no fields; the route alone selects the operation.
    /// </summary>
    [Route("/api/LDAP/ForceSync", "POST")]
    public class LDAPForceSyncRequest
    {

    }

    /// <summary>
    /// Carries only ResponseStatus, where ServiceStack places error details on failure.
    /// </summary>
    public class LDAPForceSyncResponse
    {

        /// <summary>
        /// The response status
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion
   }

#endregion
