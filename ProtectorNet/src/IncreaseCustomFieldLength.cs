/*
 * Widens dbo.UserDescriptionFieldValues.Value from 60 to 256 characters. Up and Down take the same
 * three steps: drop vw_PhotoBadgingHelper if it exists, alter the column, then recreate the view
 * from the shared CreateViewSql. The view is schema-bound and reads Value, so it must be out of
 * the way while the column changes.
 */
namespace ProtectorNet 
{
	using System; 
	using System.Data.Entity.Migrations;
	 
	public partial class IncreaseCustomFieldLength : DbMigration
	{ 
		public override void Up() 
		{ 
            // The existence check lets this run where the view is absent, instead of failing on
            // DROP VIEW.
            Sql(@"IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS
                    WHERE TABLE_NAME = 'vw_PhotoBadgingHelper')
                DROP VIEW vw_PhotoBadgingHelper");

            // SQL Server will not alter a column that a schema-bound view references, which is why
            // the drop above must come first.
            AlterColumn("dbo.UserDescriptionFieldValues", "Value", c => c.String(nullable: false, maxLength: 256));

            // The view is recreated only after the alter, so it binds to the widened column.
            Sql(CreateViewSql);
		}

		/// <summary>
		/// The view gives one row per card whose user and card are both undeleted and whose
		/// SiteCode is above 0, so a user with two such cards appears twice; site code 12 and card
		/// 3456 give RecordId 12-3456. ROW_NUMBER numbers each user's values for undeleted fields
		/// by field Id, and MAX(case) pivots numbers 1 to 10 into Custom1 to Custom10: fields 4, 9
		/// and 12 land in Custom1, Custom2 and Custom3. The LEFT JOIN keeps users with no values,
		/// leaving nulls. Partitions lists names, each followed by a comma and space.
		/// </summary>
		private const string CreateViewSql = @"
            CREATE VIEW vw_PhotoBadgingHelper WITH SCHEMABINDING
            AS
	            SELECT 
		            DISTINCT Convert(varchar(20),user_side.SiteCode) + '-' + Convert(varchar(20),user_side.CardNumber) as RecordId ,
		            user_side.Id as UserId,
		            user_side.FirstName,
		            user_side.LastName,
		            user_side.StartedOn,
		            user_side.ExpiresOn,
		            user_side.Master,
		            user_side.Supervisor,
		            user_side.SiteCode,
		            user_side.CardNumber,
		            Convert(nvarchar(60), user_side.CustomerName) as CustomerName,
		            user_side.CanDisengageEmergencyAlarm,
		            user_side.CanTripleSwipe as ""TripleSwipe"",
		            user_side.FirstCardInEnabled,
		            user_side.AutoOpener,
		            cf_side.Custom1,
		            cf_side.Custom2,
		            cf_side.Custom3,
		            cf_side.Custom4,
		            cf_side.Custom5,
		            cf_side.Custom6,
		            cf_side.Custom7,
		            cf_side.Custom8,
		            cf_side.Custom9,
		            cf_side.Custom10,
		            (select Name + ', ' from dbo.Partitions as p INNER JOIN dbo.UserPartitions as up on up.User_Id = user_side.id and p.Id = up.Partition_Id for xml path('')) as Partitions
	            FROM
		            (SELECT 
			            u.Id,
			            u.FirstName,
			            u.LastName,
			            u.StartedOn,
			            u.ExpiresOn,
			            u.IsMaster as ""Master"",
			            u.IsSupervisor as ""Supervisor"",
			            u.CanDisengageEmergencyAlarm, 
			            u.CanTripleSwipe,
			            u.FirstCardInEnabled,
			            u.HandicapOpener as ""AutoOpener"",
			            c.SiteCode,
			            c.CardNumber,
			            cx.Name as CustomerName,
			            cx.Id as CustomerId

		            FROM 
			            dbo.Users AS u INNER JOIN
			            dbo.Cards AS c ON c.UserId = u.Id INNER JOIN
			            dbo.Customers AS cx ON cx.Id = u.CustomerId 

		            WHERE
			            u.DeletedOn is null and 
			            c.DeletedOn is null and 
			            c.SiteCode > 0) as user_side LEFT JOIN
		            (
			            SELECT
				            UserId,
				            MAX(CustomerId) as CustomerId,
				            MAX(case when FieldCount = 1 then value end) AS Custom1,
				            MAX(case when FieldCount = 2 then value end) AS Custom2,
				            MAX(case when FieldCount = 3 then value end) AS Custom3,
				            MAX(case when FieldCount = 4 then value end) AS Custom4,
				            MAX(case when FieldCount = 5 then value end) AS Custom5,
				            MAX(case when FieldCount = 6 then value end) AS Custom6,
				            MAX(case when FieldCount = 7 then value end) AS Custom7,
				            MAX(case when FieldCount = 8 then value end) AS Custom8,
				            MAX(case when FieldCount = 9 then value end) AS Custom9,
				            MAX(case when FieldCount = 10 then value end) AS Custom10
			            FROM (
				            SELECT
					            udf.Id,
					            udf.Name,
					            udf.CustomerId,
					            udfv.Value,
					            udfv.UserId,
					            ROW_NUMBER() OVER(PARTITION BY udfv.UserId ORDER BY udf.Id) as FieldCount
				            FROM 
					            dbo.UserDescriptionFields as udf INNER JOIN
					            dbo.UserDescriptionFieldValues as udfv on udf.Id = udfv.DescriptionFieldId
				            WHERE
					            udf.DeletedOn is null	
				            ) as SourceTable
			            GROUP BY
				            UserId) as cf_side on cf_side.UserId = user_side.Id";
		 
		/// <summary>
		/// Reverses Up in the same drop, alter, recreate order, because the schema-bound view
		/// blocks this alter just as it does in Up.
		/// </summary>
		public override void Down() 
		{
            Sql(@"IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS
                    WHERE TABLE_NAME = 'vw_PhotoBadgingHelper')
                DROP VIEW vw_PhotoBadgingHelper");

            // Narrowing back to 60 fails on SQL Server if any stored Value is longer than 60
            // characters.
            AlterColumn("dbo.UserDescriptionFieldValues", "Value", c => c.String(nullable: false, maxLength: 60));

            Sql(CreateViewSql);
		} 
	} 
} 
