/*
 * Extension methods that add filtering, sorting, eager loading and paging to Entity Framework
 * queries and return the query, so they can be chained before it runs. The filters restrict rows
 * to one customer, to partitions the session's administrator may reach, or to records not
 * soft-deleted, and accept an optional dynamic filter string. Ordering goes through the
 * string-based OrderBy and ThenBy helpers, so sort keys are chosen by property name. Each method
 * only extends the expression tree; the database is queried when the caller enumerates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;
using ProtectorNet.Db;
using System.Data.Entity;

namespace ProtectorNet
{
    public static class ServiceExtensionHelpers
    {
        internal static IQueryable<T> HandlePagination<T>( this IQueryable<T> query, int pageNum, int perPage, IEnumerable<OrderByDefinition> orderBy )
        {
            // Pages are 1-based: page 3 at 20 per page skips 40 rows and takes 20. Ordering is
            // applied before Skip because Entity Framework rejects Skip on an unordered query.
            return query.HandleOrderBy( orderBy ).Skip( ( pageNum - 1 ) * perPage ).Take( perPage );
        }

        internal static IQueryable<T> HandleOrderBy<T>( this IQueryable<T> query, IEnumerable<OrderByDefinition> orderBy )
        {
            // The first definition must start a new ordering with OrderBy; each later one extends
            // it with ThenBy, acting as a tie-breaker.
            bool first = true;
            IOrderedQueryable<T> orderedQueryable = null;

            // With no definitions the loop never runs and null is returned instead of the original
            // query.
            foreach( var sortOrder in orderBy )
            {
                // Any direction other than Asc sorts descending.
                if( sortOrder.Direction == OrderByDirection.Asc )
                {
                    orderedQueryable = first ? query.OrderBy( sortOrder.PropertyName ) : orderedQueryable.ThenBy( sortOrder.PropertyName );
                }
                else
                {
                    orderedQueryable = first ? query.OrderByDescending( sortOrder.PropertyName ) : orderedQueryable.ThenByDescending( sortOrder.PropertyName );
                }

                first = false;
            }

            return orderedQueryable;
        }

        internal static IQueryable<T> ApplyPagination<T>( this IQueryable<T> query, int currentPage, int pageSize, params string[] orderBys )
        {
            // The first name is an OrderBy and each later name a ThenBy, so later names act as
            // tie-breakers.
            IOrderedQueryable<T> ordered = null;
            foreach( var item in orderBys ) {
                ordered = ordered == null ? query.OrderBy( item ) : ordered.ThenBy( item );
            }
            // With no names the query is kept unsorted rather than replaced by null.
            if( ordered != null )
                query = ordered;

            // Same 1-based paging rule as HandlePagination: page 1 skips nothing.
            query = query.Skip( ( currentPage - 1 ) * pageSize ).Take( pageSize );

            return query;
        }

        /// <summary>
        /// The captured customerId becomes a query parameter, so the filter runs in the database.
        /// </summary>
        internal static IQueryable<T> BindCustomer<T>( this IQueryable<T> query, int customerId ) where T : class, IBelongToACustomer
        {
            return query.Where( a => a.CustomerId == customerId );
        }

        /// <summary>
        /// Adds a filter on the query to restrict those to returned to those the current admin has access to
        /// </summary>
        public static IQueryable<T> FilterByPartitionAccess<T>( this IQueryable<T> query, IAdminSession session ) where T : class, IBelongToAPartition
        {
            // Partitions of other customers are excluded for every session, system administrators
            // included.
            query = query.Where( a => a.Partition.CustomerId == session.CustomerId );

            // Other administrators also need at least one privilege row on the partition under
            // their own administrator id, for any permission.
            if( !session.IsSysAdmin ) {
                query = query.Where( x =>
                                     x.Partition.PartitionPrivileges.Where( a => a.AdministratorId == session.AdministratorId ).Any()
                               );
            }

            return query;
        }

        /// <summary>
        /// Adds a filter on the query to restrict those to returned to those the current admin has access to
        /// </summary>
        public static IQueryable<T> FilterByPartitionAccess<T>( this IQueryable<T> query, IAdminSession session, params Permissions[] privilegesRequired ) where T : class, IBelongToAPartition
        {
            // With no permissions listed the query comes back unchanged, without even the customer
            // filter.
            if( privilegesRequired == null || privilegesRequired.Length == 0 )
                return query;

            query = query.Where( a => a.Partition.CustomerId == session.CustomerId );

            if( !session.IsSysAdmin ) {
                // Each permission adds its own Where, so the administrator must hold all of them:
                // two listed permissions need two matching privilege rows on the same partition.
                foreach( var priv in privilegesRequired ) {
                    // The enum name is computed outside the lambda, so the query compares the
                    // stored permission id against a plain string.
                    var pString = priv.ToString();
                    query = query.Where( x =>
                                         x.Partition.PartitionPrivileges.Where( a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == pString ).Any()
                                   );
                }
            }

            return query;
        }

        /// <summary>
        /// Adds a filter on the query to restrict those to returned to those the current admin has access to
        /// </summary>
        public static IQueryable<T> FilterByPartitionAccessWithFailover<T>( this IQueryable<T> query, IAdminSession session, params Permissions[] perms ) where T : class, IBelongToAPartition
        {
            // There is no early return here, so the customer filter applies even when no
            // permissions are passed.
            query = query.Where( a => a.Partition.CustomerId == session.CustomerId );

            if( !session.IsSysAdmin ) {
                // Any one listed permission is enough: the names go into a list checked with
                // Contains. An empty list matches nothing, so a non-system administrator then gets
                // no rows.
                var paramData = new List<string>();
                foreach( var pe in perms ) {
                    paramData.Add( pe.ToString() );
                }
                query = query.Where( x =>
                                     x.Partition.PartitionPrivileges.Where( a => a.AdministratorId == session.AdministratorId && paramData.Contains( a.AvailablePermissionId ) ).Any()
                               );
            }

            return query;
        }
        /// <summary>
        /// Same all-permissions rule as FilterByPartitionAccess, applied to partitions themselves
        /// instead of to records that belong to one.
        /// </summary>
        public static IQueryable<Partition> FilterPartitionByAccess( this IQueryable<Partition> query, IAdminSession session, params Permissions[] privilegesRequired ) 
        {
            if( privilegesRequired == null || privilegesRequired.Length == 0 )
                return query;

            query = query.Where( a => a.CustomerId == session.CustomerId );

            if( !session.IsSysAdmin ) {
                foreach( var priv in privilegesRequired ) {
                    var pString = priv.ToString();
                    query = query.Where( x =>
                                         x.PartitionPrivileges.Where( a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == pString ).Any()
                                   );
                }
            }

            return query;
        }
        /// <summary>
        /// Adds a filter on the query to leave out soft deleted records
        /// </summary>
        internal static IQueryable<T> FilterSoftDeleted<T>( this IQueryable<T> query ) where T : class, ISoftDeletable
        {
            // Soft-deleted rows carry a DeletedOn time; live rows have it null.
            return query.Where( a => a.DeletedOn == null );
        }

        /// <summary>
        /// Includes the specified related properties in the query
        /// </summary>
        internal static IQueryable<T> IncludeProperties<T>( this IQueryable<T> query, params string[] properties ) where T : class
        {
            // Each name goes to Entity Framework's string Include, so a dotted path reaches nested
            // navigation properties.
            foreach( var prop in properties ) {
                query = query.Include( prop );
            }

            return query;
        }

        internal static IQueryable<T> OptionalFilter<T>( this IQueryable<T> query, string filter )
        {
            if( string.IsNullOrEmpty( filter ) )
                return query;

            // The filter is a System.Linq.Dynamic.Core expression parsed at run time, e.g.
            // "CustomerId == 5", and an unparsable string throws here.
            var result = query.Where( filter );

            return result;
        }

        internal static T DoSoftDelete<T>( this T model ) where T : class, ISoftDeletable
        {
            // Only stamps the entity with the current UTC time; the row stays in the table and
            // nothing is saved by this call.
            model.DeletedOn = System.DateTime.UtcNow;
            return model;
        }
    }
}
