/*
 * Acts as a process-wide service locator. Resolve first looks the requested type up in a shared
 * thread-safe cache. On a miss, it asks the resolver set through Configure and caches any non-null
 * answer. ManualRegister writes into the same cache, so its entries win over the resolver, and R
 * is a short alias of Resolve.
 */
using System;
using System.Collections.Concurrent;

namespace ProtectorNet
{
	public static class IOC
	{
		#region Static

        static ConcurrentDictionary<Type, object> cache 
            = new ConcurrentDictionary<Type, object>();

        static Func<Type, object> resolveFunction
            = null;

        #endregion


        #region Methods

        /// <summary>
        /// Replacing the resolver leaves the cache untouched, so types resolved earlier keep their
        /// previous instances.
        /// </summary>
        internal static void Configure(Func<Type, object> resolver = null)
        {
            resolveFunction
                = resolver;
        }

        public static T R<T>(bool throwExceptionOnNotFound = true)
		{
            return Resolve<T>(throwExceptionOnNotFound);
		}

        public static T Resolve<T>(bool throwExceptionOnNotFound = true)
        {
            var result
                = default(T);

            object objectFromCache;

            if(cache.TryGetValue(typeof(T), out objectFromCache))
            {
                result
                    = (T)objectFromCache;
            }
            else if(resolveFunction != null)
            {
                T resolvedObj
                    = (T)resolveFunction.Invoke(typeof(T));

                // A null result is not cached, so the resolver is asked again on the next request
                // for this type.
                if(resolvedObj != null)
                {
                    cache.AddOrUpdate(typeof(T), resolvedObj, (type, obj) =>
                        {
                            return resolvedObj;
                        });

                    result
                        = resolvedObj;
                }
            }

            // Reached both when the resolver returned null and when no resolver was configured.
            if (result == null && throwExceptionOnNotFound)
            {
                throw new DepdencyNotFoundException(typeof(T));
            }

            return result;
        }

        /// <summary>
        /// The entry is keyed by the static type T, so an instance registered as a concrete class
        /// is not found by resolving its interface, and an existing entry for T is overwritten.
        /// </summary>
        internal static void ManualRegister<T>(T obj)
        {
            cache.AddOrUpdate(typeof(T), 
                              obj,
                              (type, obj1) =>
                              {
                                  return obj;
                              });
        }

        #endregion
    }

    [Serializable]
    class DepdencyNotFoundException
        : Exception
    {
        #region Properties

        public Type RequestedType { get; set; }

        #endregion

        #region Lifetime

        public DepdencyNotFoundException(Type type)
            : base(string.Format("Type {0} Not Found", type))
        {

        }

        #endregion
    }
}
