// Stands in for EntityFramework.Extended's batch extensions (library not served): IQueryable<T>.Delete(),
// run through Entity Framework 6 as one set-based DELETE on SQL Server.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Text;

namespace EntityFramework.Extensions
{
	public static class BatchExtensions
	{
		/// <summary>
		/// Deletes every row the query selects with one DELETE statement, run right away (not through
		/// the change tracker and not waiting for SaveChanges). The query's own parameters are passed
		/// as command parameters. Returns the number of rows deleted.
		/// </summary>
		public static int Delete<T>(this IQueryable<T> source) where T : class
		{
			if (source == null) {
				throw new ArgumentNullException("source");
			}

			var query = ToObjectQuery(source);
			var context = query.Context;
			var selectSql = query.ToTraceString();

			string table;
			List<string> keys;
			GetTableAndKeys(context, typeof(T), out table, out keys);

			var sql = new StringBuilder();
			sql.AppendLine("DELETE [j0]");
			sql.AppendLine("FROM " + table + " AS [j0]");
			sql.AppendLine("INNER JOIN (");
			sql.AppendLine(selectSql);
			sql.Append(") AS [j1] ON ");
			sql.Append(string.Join(" AND ", keys.Select(k => "[j0]." + Quote(k) + " = [j1]." + Quote(k))));

			var storeConnection = ((EntityConnection)context.Connection).StoreConnection;
			var parameters = new List<object>();

			using (var command = storeConnection.CreateCommand()) {
				foreach (var p in query.Parameters) {
					var parameter = command.CreateParameter();
					parameter.ParameterName = p.Name;
					parameter.Value = p.Value ?? DBNull.Value;
					parameters.Add(parameter);
				}
			}

			return context.ExecuteStoreCommand(sql.ToString(), parameters.ToArray());
		}

		/// <summary>
		/// The ObjectQuery behind a DbSet/DbQuery (or the query itself when it is one).
		/// </summary>
		static ObjectQuery ToObjectQuery(IQueryable source)
		{
			var objectQuery = source as ObjectQuery;

			if (objectQuery != null) {
				return objectQuery;
			}

			// DbQuery<T> exposes its ObjectQuery only through EF's internal query interfaces.
			var adapter = source.GetType().GetInterface("System.Data.Entity.Internal.Linq.IInternalQueryAdapter");

			if (adapter == null) {
				throw new ArgumentException("The query is not an Entity Framework query.", "source");
			}

			var internalQuery = adapter.GetProperty("InternalQuery").GetValue(source, null);
			var internalQueryInterface = internalQuery.GetType().GetInterface("System.Data.Entity.Internal.Linq.IInternalQuery");

			return (ObjectQuery)internalQueryInterface.GetProperty("ObjectQuery").GetValue(internalQuery, null);
		}

		/// <summary>
		/// The quoted store table of an entity type, and its key columns (the generated SELECT names store
		/// columns after the column, so each key is joined by the same name on both sides).
		/// </summary>
		static void GetTableAndKeys(ObjectContext context, Type clrType, out string table, out List<string> keys)
		{
			var workspace = context.MetadataWorkspace;
			var objectItems = (ObjectItemCollection)workspace.GetItemCollection(DataSpace.OSpace);
			var objectType = workspace.GetItems<EntityType>(DataSpace.OSpace).Single(e => objectItems.GetClrType(e) == clrType);
			var candidates = workspace.GetItems<EntityType>(DataSpace.CSpace).Where(e => e.Name == objectType.Name).ToList();
			var conceptualType = candidates.Count == 1 ? candidates[0] : candidates.Single(e => e.FullName == objectType.FullName);

			var setMapping = workspace.GetItems<EntityContainerMapping>(DataSpace.CSSpace)
				.SelectMany(c => c.EntitySetMappings)
				.First(s => IsOfType(conceptualType, s.EntitySet.ElementType));

			var typeMapping = setMapping.EntityTypeMappings.FirstOrDefault(m => m.EntityType == conceptualType || m.IsOfEntityTypes.Contains(conceptualType))
				?? setMapping.EntityTypeMappings.First(m => m.IsOfEntityTypes.Any(t => IsOfType(conceptualType, t)));

			var fragment = typeMapping.Fragments.First();
			var storeSet = fragment.StoreEntitySet;
			var schema = (string)storeSet.MetadataProperties["Schema"].Value ?? storeSet.Schema;
			var tableName = (string)storeSet.MetadataProperties["Table"].Value ?? storeSet.Name;

			table = (string.IsNullOrEmpty(schema) ? "" : Quote(schema) + ".") + Quote(tableName);

			var columns = fragment.PropertyMappings.OfType<ScalarPropertyMapping>().ToDictionary(p => p.Property.Name, p => p.Column.Name);

			keys = conceptualType.KeyMembers
				.Select(k => columns.ContainsKey(k.Name) ? columns[k.Name] : k.Name)
				.ToList();
		}

		static bool IsOfType(EntityType type, EntityTypeBase baseType)
		{
			for (EdmType t = type; t != null; t = t.BaseType) {
				if (t == baseType) {
					return true;
				}
			}

			return false;
		}

		static string Quote(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}
	}
}
