/*
 * Serves crisis-level records to authenticated admin sessions: Get pages through the session
 * customer's levels, and Put, limited to system administrators, edits one level by id. Each
 * request opens its own MainDatabaseContext from the admin session and disposes it before
 * returning. Put binds, logs, validates and only then saves.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Web;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using log4net;
using ServiceStack.Common;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.WebHost.Endpoints;

namespace ProtectorNet.WebServices.SecurityLevelsService
{
	[Authenticate]
	[ServiceDescription("Crisis Levels Service", "Manage crisis levels within your system")]
	public class SecurityLevelsService : HCServiceBase
	{
		[ServiceMethodDescription("Query crisis levels")]
		[ServiceReturnType(typeof(GenericPagedResponse<SecurityLevel>))]
		public object Get(QueryCrisisLevels request)
		{
			var session = AdminSession;

			using (var db = new MainDatabaseContext(session))
			{
				var query = db.SecurityLevels
					.BindCustomer(session.CustomerId)
					.OptionalFilter(request.Filter);

				// The OrderByDefinition passed here sorts by Level ascending.
				return this.DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Level"));
			}
		}

		[RequiresSysAdmin]
		[ServiceMethodDescription("Update crisis levels")]
		[ServiceReturnType(typeof(GenericUpdateResponse))]
		public object Put(UpdateCrisisLevels request)
		{
			var session = AdminSession;

			using (var db = new MainDatabaseContext(session))
			{
				var level = db.SecurityLevels
					.BindCustomer(session.CustomerId)
					.Where(a => a.Id == request.Id)
					.FirstOrDefault();

				if (level == null)
				{
					return ReturnValidationError(Request, Response, request,
												 new ValidationResult("Security Level Not Found"));
				}

				ModelBinder.Bind(level, request.Properties);

				// The activity entry is made after binding and before saving, on the same context,
				// so it sees the bound values.
				AdminLogFactory.SecurityLevelActivity(db, ActivityType.Modify, session, level, FindChanges<SecurityLevel, int>(db, level.Id, a => a.Entity.Id));

				if (Validate(level))
				{
					var events = db.SaveChanges();

					return new GenericUpdateResponse { Changes = events, Id = request.Id };
				}

				// Validation failed, so the context is disposed without SaveChanges and neither
				// the bound edits nor the log entry made on it are saved.
				return null;
			}

		}
	}
}
