/*
 * Extends the ServiceStack cache client with tenant-scoped overloads. Add, set, get, remove and
 * flush take a tenant config, or for one Get a tenant Guid. Set can expire at a time or after a
 * span.
 */
using System;
using ServiceStack.CacheAccess;

namespace ProtectorNet.CommServer
{
    public interface ITenantCacheClient : ICacheClient
    {
        bool Add<T>(ITenantConfig config, string key, T value);

        bool Set<T>(ITenantConfig config, string key, T value);

        bool Set<T>(ITenantConfig session, string key, T value, DateTime expiresAt);

        bool Set<T>(ITenantConfig session, string key, T value, TimeSpan expiresIn);

        T Get<T>(ITenantConfig config, string key);
        T Get<T>(Guid tenantId, string key);

        bool Remove(ITenantConfig session, string key);

        void FlushAll(ITenantConfig session);
    }
}
