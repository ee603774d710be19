/*
 * Base class for the web services. It gives them the admin session, tenant lookup and connection
 * string, paging with default ordering, checks on partition access and model validation, and
 * change lookup in the database context. The validation helpers write the error response to the
 * client and close it themselves, so a caller that gets false or null should stop handling the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceHost;
using System.ComponentModel.DataAnnotations;
using ServiceStack.Validation;
using ServiceStack.WebHost.Endpoints.Extensions;
using ServiceStack.Common;

namespace ProtectorNet.WebServices
{
    public class HCServiceBase : Service
    {
        /// <summary>
        /// Resolved once when the service is created and read by GetTenantEndpoint to decide
        /// whether the request carries a tenant subdomain.
        /// </summary>
        internal IMultiTenantConfigurationManager multiTenantConfigurationManager = IOC.R<IMultiTenantConfigurationManager>(true);

        public IAdminSession AdminSession
        {
            get
            {
                return SessionAs<IAdminSession>();
            }
        }

        /// <summary>
        /// Returns false after writing a "PartitionIds" validation error if the list is null or
        /// empty, or if any id is not in the allowed set. The allowed set is the customer's
        /// non-deleted partitions on which this administrator holds the given permission and whose
        /// id is in partitionIds. For a sysadmin it is every non-deleted partition of the customer.
        /// </summary>
        public bool ValidatePartitionSelection(MainDatabaseContext db, object request, IAdminSession session, int[] partitionIds, Permissions permission)
        {
            // The enum name is compared against AvailablePermissionId, so privileges are matched
            // by permission name.
            var perm = permission.ToString();

            if (partitionIds == null || partitionIds.Count() == 0)
            {
                ReturnValidationError(Request, Response, request, new ValidationResult("No Partitions Specified", new[] { "PartitionIds" }));
                return false;
            }
            var allowedPartitions = db.Partitions
                                .BindCustomer(session.CustomerId)
                                .FilterSoftDeleted()
                                .Where(a => session.IsSysAdmin || (a.PartitionPrivileges.Where(b => b.AdministratorId == session.AdministratorId && b.AvailablePermissionId == perm).Any()
                                                                    && partitionIds.Contains(a.Id)))
                                .ToList();
            // A single id outside the allowed set rejects the whole selection, even if the other
            // ids are valid.
            foreach (var partId in partitionIds)
            {
                if (!allowedPartitions.Any(a => a.Id == partId))
                {
                    ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition Specified", new[] { "PartitionIds" }));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills in defaults for missing paging input. A page number of 0 or less becomes 1. A page
        /// size of 0 or less becomes int.MaxValue, so all rows come on one page. With no ordering
        /// requested, defaultOrderBy is used. TotalRecords is counted on the unpaged query.
        /// </summary>
        public GenericPagedResponse<T> DefaultPagedResponse<T>(IQueryable<T> query, IPagedRequest<T> request, params OrderByDefinition[] defaultOrderBy)
        {
            return new GenericPagedResponse<T>(new PagedResultSet<T>(query.Count(), query, 
                (request.PageNumber <= 0) ? 1 : request.PageNumber,
                (request.PerPage <= 0) ? int.MaxValue : request.PerPage,
                (request.OrderByDefintion == null || request.OrderByDefintion.Count == 0) ? defaultOrderBy.ToList() : request.OrderByDefintion
                ));
        }

        /// <summary>
        /// Returns null outside multi-tenant mode, or when the request has no "Subdomain" item or
        /// it is null.
        /// </summary>
        public string GetTenantEndpoint()
        {
            if (!multiTenantConfigurationManager.MultiTenantMode)
            {
                return null;
            }

            var req = this.RequestContext.Get<IHttpRequest>();
            if (!req.Items.Keys.Contains("Subdomain") || req.Items["Subdomain"] == null)
            {
                return null;
            }
            return req.Items["Subdomain"].ToString();
        }

        /// <summary>
        /// Reads the tenant stored under the "Tenant" request item, or null if there is none.
        /// </summary>
        public MultiTenantConfigurationItem GetTenant()
        {
            var req = this.RequestContext.Get<IHttpRequest>();
            if (!req.Items.Keys.Contains("Tenant") || req.Items["Tenant"] == null)
            {
                return null;
            }
            return (MultiTenantConfigurationItem)req.Items["Tenant"];
        }


        /// <summary>
        /// Uses the tenant's own connection string when a tenant is on the request, and otherwise
        /// the configured "MainDatabaseContext" string.
        /// </summary>
        public string GetConnectionString()
        {
            var tenant = GetTenant();
            if (tenant == null)
            {
                return System.Configuration.ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString;
            }
            return tenant.ConnectionString;
        }

        /// <summary>
        /// Same defaults as DefaultPagedResponse, but the paging input is typed by RT while the
        /// results are of type T.
        /// </summary>
        public object DefaultProjectedPagedResponse<T,RT>(IQueryable<T> query, IPagedRequest<RT> request, params OrderByDefinition[] defaultOrderBy)
        {
            return new GenericPagedResponse<T>(new PagedResultSet<T>(query.Count(), query,
                (request.PageNumber <= 0) ? 1 : request.PageNumber,
                (request.PerPage <= 0) ? int.MaxValue : request.PerPage,
                (request.OrderByDefintion == null || request.OrderByDefintion.Count == 0) ? defaultOrderBy.ToList() : request.OrderByDefintion
                ));
        }

        /// <summary>
        /// Each ValidationResult becomes a field error with code "valError" and its first member
        /// name. The response is written and closed here, and null is returned for the caller to
        /// pass back.
        /// </summary>
        public virtual object ReturnValidationError(IHttpRequest req, IHttpResponse res, object requestDto, params ValidationResult[] errors)
        {
            var rslt = requestDto.CreateErrorResponse(new ValidationErrorResult(errors.Select(a => new ValidationErrorField("valError", a.MemberNames.FirstOrDefault(), a.ErrorMessage)).ToList()));
            res.WriteToResponse(req, rslt);
            res.Close();
            return null;
        }

        /// <summary>
        /// The name of the property the expression selects, e.g. NameOf&lt;T&gt;(a => a.Name) gives "Name".
        /// </summary>
        public string NameOf<T>(Expression<Func<T, object>> property)
        {
            // Unwraps the Convert node the compiler adds when a value-type property is returned as
            // object, for example a => a.Id for an int Id.
            var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }

        public virtual IQueryable<T> BindCustomer<T>(IQueryable<T> query, int customerId) where T : class, IBelongToACustomer
        {
            return query.Where(a => a.CustomerId == customerId);
        }

        public virtual T ApplyPatch<T>(T model, IEnumerable<PatchPropertyUpdate> updates) where T : class
        {
            ModelBinder.Bind<T>(model, updates);
            return model;
        }

        /// <summary>
        /// Checks all data-annotation attributes on the model, including non-Required ones. On
        /// failure it writes a "valError" response, closes it and returns false.
        /// </summary>
        public virtual bool Validate<T>(T model)
        {
            var props = typeof(T).GetProperties();
            var valctx = new ValidationContext(model, null, null);
            var rstls = new List<ValidationResult>();
            if (!Validator.TryValidateObject(model, valctx, rstls, true))
            {
                var rslt = model.CreateErrorResponse(new ValidationErrorResult(rstls.Select(a => new ValidationErrorField("valError", a.MemberNames.FirstOrDefault(), a.ErrorMessage)).ToList()));

                Response.WriteToResponse(Request, rslt);
                Response.Close();
                return false;
            }
            return true;
        }

        protected System.Data.Entity.Infrastructure.DbEntityEntry<TEntity> FindChanges<TEntity, TVal>(MainDatabaseContext db, TVal value, Expression<Func<System.Data.Entity.Infrastructure.DbEntityEntry<TEntity>, TVal>> selector) where TEntity : class
        {
            // Detection runs first so that the tracked entries reflect edits made since the last
            // check.
            db.ChangeTracker.DetectChanges();
            // Builds entry => selector(entry) == value. For example, e => e.Entity.Id with value 5
            // finds the tracked entry whose entity Id is 5, or null if none matches.
            var BiEq = System.Linq.Expressions.Expression.Equal(
               selector.Body, System.Linq.Expressions.Expression.Constant(value));
            var l = selector.Parameters;
            var lt = System.Linq.Expressions.Expression.Lambda<System.Func<System.Data.Entity.Infrastructure.DbEntityEntry<TEntity>, bool>>(BiEq,
                   l);


            return db.ChangeTracker.Entries<TEntity>().AsQueryable().Where(lt).FirstOrDefault();
        }
    }
}
