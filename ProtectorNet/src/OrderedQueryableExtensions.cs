/*
 * Sorts an IQueryable by a property whose name is known only at run time, building the same
 * expression tree a typed key lambda would produce and handing it to the query's own provider. The
 * four public extensions differ only in two flags passed to one shared builder: whether the sort
 * is descending and whether it adds a secondary key to a query that is already ordered. Nothing is
 * executed here; the result is a new query that runs when enumerated.
 */
using System.Linq;
using System.Web;

namespace ProtectorNet
{
    public static class OrderedQueryableExtensions
    {
        private static IOrderedQueryable<T> OrderingHelper<T>(IQueryable<T> source, string propertyName, bool descending, bool anotherLevel)
        {
            var param = System.Linq.Expressions.Expression.Parameter(typeof(T), string.Empty); // I don't care about some naming
            // PropertyOrField throws ArgumentException when T has no property or field of that
            // name, so a bad name fails while the query is being built.
            var property = System.Linq.Expressions.Expression.PropertyOrField(param, propertyName);
            var sort = System.Linq.Expressions.Expression.Lambda(property, param);
            // The method name comes from the two flags, e.g. descending with anotherLevel gives
            // ThenByDescending; the generic arguments are T and the member's own type, so an int
            // key stays an int.
            var call = System.Linq.Expressions.Expression.Call(
                typeof(Queryable),
                (!anotherLevel ? "OrderBy" : "ThenBy") + (descending ? "Descending" : string.Empty),//will use the right extension "ThenBy" or "ThenByDescending" if the OrderBy is already applied
                new[] { typeof(T), property.Type },
                source.Expression,
                System.Linq.Expressions.Expression.Quote(sort));
            // The cast relies on the provider returning a query object that also implements
            // IOrderedQueryable<T>.
            return (IOrderedQueryable<T>)source.Provider.CreateQuery<T>(call);
        }

        public static IOrderedQueryable<T> OrderBy<T>(this IQueryable<T> source, string propertyName)
        {
            return OrderingHelper(source, propertyName, false, false);
        }

        public static IOrderedQueryable<T> OrderByDescending<T>(this IQueryable<T> source, string propertyName)
        {
            return OrderingHelper(source, propertyName, true, false);
        }

        public static IOrderedQueryable<T> ThenBy<T>(this IOrderedQueryable<T> source, string propertyName)
        {
            return OrderingHelper(source, propertyName, false, true);
        }

        public static IOrderedQueryable<T> ThenByDescending<T>(this IOrderedQueryable<T> source, string propertyName)
        {
            return OrderingHelper(source, propertyName, true, true);
        }
    }
}
