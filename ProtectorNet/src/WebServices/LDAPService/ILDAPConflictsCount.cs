/*
 * Request and response messages for counting LDAP conflicts.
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
    #region Get Conflicts Count
    /// <summary>
    /// Parameterless GET on the Conflicts/Count route.
    /// </summary>
    [Route("/api/LDAP/Conflicts/Count", "GET")]
    public class LDAPConflictsCountRequest
    {

    }

    /// <summary>
    /// Result is nullable, so a response may carry no count at all. ResponseStatus is where
    /// ServiceStack puts error details.
    /// </summary>
    public class LDAPConflictsCountResponse
    {
        /// <summary>
        /// Return number of conflicts
        /// </summary>
        public int? Result { get; set; }

        /// <summary>
        /// The response status
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion
}

#endregion
