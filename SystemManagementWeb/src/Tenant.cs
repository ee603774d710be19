using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;

namespace SystemManagementWeb
{
    /// <summary>
    /// Holds the tenant fields that clients send to the add and update routes.
    /// </summary>
    public class Tenant
    {
        [Required, StringLength(255)]
        public string Name { get; set; }

        [Required]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Required on a non-nullable bool never fails, because false is a value rather than null,
        /// so an omitted Enabled simply arrives as false.
        /// </summary>
        [Required]
        public bool Enabled { get; set; }

        [Required]
        public List<string> EndPoints { get; set; }

        [Required]
        public List<string> PanelMACs { get; set; }
    }

    /// <summary>
    /// These classes are ServiceStack request types: the Route attribute binds a URL and verb to
    /// each one, and a {Id} segment fills the Id property from the path.
    /// </summary>
    [Route("/api/tenant", "GET")]
    public class GetTenants
    {
    }

    [Route("/api/tenant/{Id}", "GET")]
    public class GetTenant
    {
        public Guid Id { get; set; }
    }

    /// <summary>
    /// Inherits every Tenant field, so the POST body has the same shape as a tenant entry. The
    /// server assigns the Id.
    /// </summary>
    [Route("/api/tenant", "POST")]
    public class AddTenant : Tenant
    {
    }

    [Route("/api/tenant/{Id}", "PUT")]
    public class UpdateTenant : Tenant
    {
        public Guid Id { get; set; }
    }

    [Route("/api/tenant/{Id}", "DELETE")]
    public class DeleteTenant
    {
        public Guid Id { get; set; }
    }

    [Route("/api/tenant/enable", "POST")]
    public class EnableMultiTenant
    {

    }

    [Route("/api/tenant/{Id}/License", "GET")]
    public class GetTenantLicense
    {
        public Guid Id { get; set; }
    }

    public class TenantLicense
    {
        public int AccountNumber { get; set; }
        public DateTime LicenseExpiry { get; set; }
        public string Package { get; set; }
        public string BackupSchedule { get; set; }
    }

    /// <summary>
    /// No verb is given, so this route answers any HTTP method.
    /// </summary>
    [Route("/api/UnknownPanels")]
    public class GetUnknownPanels
    {
    }
}
