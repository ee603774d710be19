using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using ProtectorNet.MultiTenant;

namespace ProtectorNet
{
    /// <summary>
    /// One tenant: its database connection and the endpoints (sub-domains) and panel MACs that
    /// lead to it.
    /// </summary>
    public class MultiTenantConfigurationItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public string ConnectionString { get; set; }

        public List<string> EndPoints { get; set; } = new List<string>();

        public List<string> PanelMACs { get; set; } = new List<string>();

        /// <summary>
        /// The SQL Server instance named in the connection's Data Source (the text after '\'),
        /// or an empty string for a default instance.
        /// </summary>
        [JsonIgnore]
        public string InstanceName
        {
            get
            {
                if (string.IsNullOrEmpty(ConnectionString))
                    return string.Empty;

                string dataSource = new SqlConnectionStringBuilder(ConnectionString).DataSource;
                int index = dataSource.IndexOf('\\');
                return index < 0 ? string.Empty : dataSource.Substring(index + 1);
            }
        }

        public ITenantConfig AsTenantConfig()
        {
            return new TenantConfig(this);
        }
    }
}
