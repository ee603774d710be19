/*
 * Adds a migration extension that drops the default constraint on one column by queuing raw T-SQL,
 * which looks up the constraint's name in sys.default_constraints and executes a built ALTER TABLE
 * statement.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.SqlServer;

namespace ProtectorNet
{
    internal static class MigrationExtensions
    {
        public static void DeleteDefaultContraint(this IDbMigration migration, string tableName, string colName, bool suppressTransaction = false)
        {
            // Single quotes are doubled because both names are embedded in SQL string literals,
            // and a null name becomes empty.
            var table = (tableName ?? string.Empty).Replace("'", "''");
            var column = (colName ?? string.Empty).Replace("'", "''");
            var operation = new SqlOperation($@"DECLARE @SQL varchar(1000)
        SET @SQL='ALTER TABLE '+QUOTENAME(OBJECT_SCHEMA_NAME(object_id('{table}')))+'.'+QUOTENAME(OBJECT_NAME(object_id('{table}')))+' DROP CONSTRAINT '+(SELECT QUOTENAME(name)
        FROM sys.default_constraints
        WHERE parent_object_id = object_id('{table}')
        AND col_name(parent_object_id, parent_column_id) = '{column}');
        PRINT @SQL;
        EXEC(@SQL);") { SuppressTransaction = suppressTransaction };
            migration.AddOperation(operation);
        }
    }
}
