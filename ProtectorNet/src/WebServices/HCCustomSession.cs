/*
 * ServiceStack auth session extended with panel, administrator, customer, partition and tenant
 * data. It also acts as its own IPrincipal, with an identity wrapping itself.
 */
using System.Collections.Generic;
using System.Security.Principal;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface.Auth;

namespace ProtectorNet.WebServices
{
    public class HCCustomSession : AuthUserSession, IAdminSession, ITenantConfig, IPrincipal
    {
        public int PanelId { get; set; }
        public int AdministratorId { get; set; }
        public int CustomerId { get; set; }
        public bool IsSysAdmin { get; set; }
        public List<PartitionInfo> Partitions { get; set; }

		public MultiTenantConfigurationItem Tenant { get; set; }

		public string ConnectionName
		{
			// Reads through Tenant, so Tenant must be assigned before ConnectionName or TenantId
			// is used.
			get { return this.Tenant.ConnectionString; }
		}
		
		public string TenantId
		{
			get { return this.Tenant.Id.ToString(); }
		}

		public HCCustomSession()
        {
            Partitions = new List<PartitionInfo>();
            // The identity wraps this same session, so its authentication state and name follow
            // later changes to the session.
            Identity = new CustomIdentity(this);
        }

        public IIdentity Identity { get; private set; }
        /// <summary>
        /// The role argument is ignored: a sysadmin is in every role, and anyone else is in none.
        /// </summary>
        public bool IsInRole(string role)
        {
            if (IsSysAdmin)
            {
                return true;
            }
    		return false;
        }


        /// <summary>
        /// Explicit IAdminSession member that forwards both get and set to the inherited FullName.
        /// </summary>
        string IAdminSession.FullName
        {
            get
            {
                return base.FullName;
            }
            set
            {
                base.FullName = value;
            }
        }
    }
}
