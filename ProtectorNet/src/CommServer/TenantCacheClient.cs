/*
 * Wraps one in-process ServiceStack MemoryCacheClient and splits it between tenants by prefixing
 * keys with the tenant id and "::". The tenant-aware Add, Get, Set and Remove overloads build the
 * prefixed key. The explicit ICacheClient members pass keys through unchanged, so they reach
 * tenant entries only when the caller gives the full prefixed key. A null config means the bare
 * key is used, so callers without a tenant share one key space.
 */
using System;
using System.Collections.Generic;
using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;

namespace ProtectorNet.CommServer
{
    public class TenantCacheClient : ITenantCacheClient
    {
        /// <summary>
        /// A single store serves every tenant, and the key prefix is the only thing that keeps
        /// tenants apart.
        /// </summary>
        private MemoryCacheClient memoryCache;

        public TenantCacheClient()
        {
            // With FlushOnDispose set to false, disposing the cache does not flush its entries
            // first.
            this.memoryCache = new MemoryCacheClient()
            {
                FlushOnDispose = false
            };
        }

        /// <summary>
        /// A null session, or a session without a tenant, returns the key unchanged. Example: key
        /// "panels" for a tenant becomes "&lt;tenant id&gt;::panels".
        /// </summary>
        public string GetTenantKey(ITenantConfig session, string key)
        {
            if (session == null || session.Tenant == null)
            {
                return key;
            }

            return string.Format("{0}::{1}", session.Tenant.Id, key);
        }
        public string GetTenantKey(Guid tenantId, string key)
        {
            return string.Format("{0}::{1}", tenantId, key);
        }

        /// <summary>
        /// With a non-null config, Tenant must be set because Tenant.Id is read directly; a null
        /// config stores the value under the bare key.
        /// </summary>
        public bool Add<T>(ITenantConfig config, string key, T value)
        {
            if (config == null)
                return this.memoryCache.Add<T>(key, value);

            return this.memoryCache.Add<T>(this.GetTenantKey(config.Tenant.Id, key), value);
        }

        public T Get<T>(ITenantConfig config, string key)
        {
            // GetTenantKey(null, key) resolves to the ITenantConfig overload and returns the key
            // unchanged, which matches how Add and Set store values under a null config.
            if (config == null)
                return this.memoryCache.Get<T>(this.GetTenantKey(null, key));

            return this.memoryCache.Get<T>(this.GetTenantKey(config.Tenant.Id, key));
        }
        /// <summary>
        /// Reads the same entry as Get(config, key) when tenantId equals config.Tenant.Id.
        /// </summary>
        public T Get<T>(Guid tenantId, string key)
        {
            return this.memoryCache.Get<T>(this.GetTenantKey(tenantId, key));
        }

        public bool Set<T>(ITenantConfig config, string key, T value)
        {
            if (config == null)
                return this.memoryCache.Set<T>(key, value);

            return this.memoryCache.Set<T>(this.GetTenantKey(config.Tenant.Id, key), value);
        }
        /// <summary>
        /// Removes entries whose keys match config.TenantId followed by a wildcard; config must not
        /// be null.
        /// </summary>
        public void FlushAll(ITenantConfig config)
        {
            this.memoryCache.RemoveByPattern(config.TenantId + "*");
        }
        /// <summary>
        /// Unlike the plain Set, the expiring overloads go through GetTenantKey(session, key), so a
        /// config whose Tenant is null also falls back to the bare key.
        /// </summary>
        public bool Set<T>(ITenantConfig session, string key, T value, DateTime expiresAt)
        {
            return this.memoryCache.Set<T>(this.GetTenantKey(session, key), value, expiresAt);
        }

        public bool Set<T>(ITenantConfig session, string key, T value, TimeSpan expiresIn)
        {
            return this.memoryCache.Set<T>(this.GetTenantKey(session, key), value, expiresIn);
        }

        public bool Remove(ITenantConfig session, string key)
        {
            return this.memoryCache.Remove(this.GetTenantKey(session, key));
        }
        /// <summary>
        /// Uses the item's Id as the prefix, so it removes what the tenant-aware calls stored
        /// whenever that Id equals a config's Tenant.Id.
        /// </summary>
        public bool Remove(MultiTenantConfigurationItem session, string key)
        {
            return this.memoryCache.Remove(this.GetTenantKey(session.Id, key));
        }

        #region ICacheClient
        /// <summary>
        /// The explicit ICacheClient members forward to the shared cache with raw keys and can only
        /// be reached through an interface reference.
        /// </summary>
        bool ICacheClient.Remove(string key)
        {
            return this.memoryCache.Remove(key);
        }

        void ICacheClient.RemoveAll(IEnumerable<string> keys)
        {
            this.memoryCache.RemoveAll(keys);
        }

        T ICacheClient.Get<T>(string key)
        {
            return this.memoryCache.Get<T>(key);
        }

        long ICacheClient.Increment(string key, uint amount)
        {
            return this.memoryCache.Increment(key, amount);
        }

        long ICacheClient.Decrement(string key, uint amount)
        {
            return this.memoryCache.Decrement(key, amount);
        }

        bool ICacheClient.Add<T>(string key, T value)
        {
            return this.memoryCache.Add<T>(key, value);
        }

        bool ICacheClient.Set<T>(string key, T value)
        {
            return this.memoryCache.Set<T>(key, value);
        }

        bool ICacheClient.Replace<T>(string key, T value)
        {
            return this.memoryCache.Replace<T>(key, value);
        }

        bool ICacheClient.Add<T>(string key, T value, DateTime expiresAt)
        {
            return this.memoryCache.Add<T>(key, value, expiresAt);
        }

        bool ICacheClient.Set<T>(string key, T value, DateTime expiresAt)
        {
            return this.memoryCache.Set<T>(key, value, expiresAt);
        }

        bool ICacheClient.Replace<T>(string key, T value, DateTime expiresAt)
        {
            return this.memoryCache.Replace<T>(key, value, expiresAt);
        }

        bool ICacheClient.Add<T>(string key, T value, TimeSpan expiresIn)
        {
            return this.memoryCache.Add<T>(key, value, expiresIn);
        }

        bool ICacheClient.Set<T>(string key, T value, TimeSpan expiresIn)
        {
            return this.memoryCache.Set<T>(key, value, expiresIn);
        }

        bool ICacheClient.Replace<T>(string key, T value, TimeSpan expiresIn)
        {
            return this.memoryCache.Replace<T>(key, value, expiresIn);
        }

        void ICacheClient.FlushAll()
        {
            this.memoryCache.FlushAll();
        }

        IDictionary<string, T> ICacheClient.GetAll<T>(IEnumerable<string> keys)
        {
            return this.memoryCache.GetAll<T>(keys);
        }

        void ICacheClient.SetAll<T>(IDictionary<string, T> values)
        {
            this.memoryCache.SetAll<T>(values);
        }

        /// <summary>
        /// Disposes the wrapped cache.
        /// </summary>
        public void Dispose()
        {
            this.memoryCache.Dispose();
        }
        #endregion
    }
}
