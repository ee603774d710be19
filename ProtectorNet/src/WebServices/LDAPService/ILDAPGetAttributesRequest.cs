/*
 * Request and response messages for listing LDAP attributes as strings.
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
    #region Get Attributes
    /// <summary>
    /// Parameterless GET; the result is a list of strings.
    /// </summary>
    [Route("/api/LDAP/Attributes", "GET")]
    public class LDAPAttributeRequest
    {

    }

    /// <summary>
    /// Results holds one string per attribute; ResponseStatus carries ServiceStack error details on
    /// failure.
    /// </summary>
    public class LDAPAttributeResponse
    {
        /// <summary>
        /// Return list of attributes
        /// </summary>
        public List<string> Results { get; set; }

        /// <summary>
        /// The response status
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion
}

#endregion
