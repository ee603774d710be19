using System.ComponentModel;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Base Class for Paged Requests that require permission checking 
    /// </summary>
    public abstract class PermissionBasedGenericPagedRequest<T> : GenericPagedRequest<T>
    {
        /// <summary>
        /// Required Permission for the request
        /// </summary>
        [Description("Requested Permission")]
        public Permissions? Permission { get; set; }

        /// <summary>
        /// Overloaded constructor for strongly typed permissions
        /// </summary>
        public PermissionBasedGenericPagedRequest(Permissions permission)
        {
            // Sets the permission the request is checked against; derived requests must pass one
            // since there is no parameterless constructor here.
            Permission = permission;
        }
    }

}
