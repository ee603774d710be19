/*
 * Request and response messages for reading the stored LDAP configuration.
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
    #region GetLDAPConfigurationRequest

    /// <summary>
    /// Takes no parameters; the route alone selects the operation.
    /// </summary>
    [Route("/api/LDAP/", "GET")]
    public class LDAPConfigurationRequest
    {

    }

    /// <summary>
    /// Configuration holds the ADConfiguration. ResponseStatus is the property ServiceStack fills
    /// with error details when the call fails.
    /// </summary>
    public class LDAPConfigurationResponse
    {
        /// <summary>
        /// Return LDAP Configuration
        /// </summary>
        public ADConfiguration Configuration { get; set; }

        /// <summary>
        /// The response status
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion


}

#endregion
