using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices
{
    public static class IncludePropertiesExtensions
    {
        /// <summary>
        /// Eager-loads the selected navigation properties, like the string form in
        /// ServiceExtensionHelpers.
        /// </summary>
        public static IQueryable<T> IncludeProperties<T>(this IQueryable<T> query, params Expression<Func<T, object>>[] properties) where T : class
        {
            return properties.Aggregate(query, (current, property) => current.Include(property));
        }
    }
}
