/*
 * Migration that rebuilds the schema-bound vw_PhotoBadgingHelper view: Up recreates it with an
 * added FullName column, and Down recreates the earlier shape without it. Each direction first
 * drops the view if present and then issues CREATE VIEW as a separate Sql call, because CREATE
 * VIEW must be the only statement in its batch and fails when the name already exists. The view
 * yields one row per active card, with its user's details, customer name, partition list and up to
 * ten custom field values.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.SqlServer;
using System.Resources;
    
namespace ProtectorNet
{
    public sealed partial class AddFullNametophotobadginghelperview : DbMigration
    {
        /// <summary>
        /// Up and Down share the same drop-then-create sequence and differ only in the FullName
        /// select item, so edits to the rest of the query must be made in both.
        /// </summary>
        public override void Up()
        {
            // The INFORMATION_SCHEMA.VIEWS check lets this run whether or not the view exists yet.
            Sql(@"IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS
                    WHERE TABLE_NAME = 'vw_PhotoBadgingHelper')
                DROP VIEW vw_PhotoBadgingHelper");
            // User rows come from users joined to their cards and customer, skipping soft-deleted
            // users or cards and cards whose SiteCode is not above zero, so a user with two live
            // cards gives two rows. RecordId joins site code and card number, so SiteCode 12 and
            // CardNumber 3456 give '12-3456'. FullName is built with '+', so under SQL Server's
            // default null handling it is NULL when either name part is NULL. CustomerName is cut
            // to 60 characters. The LEFT JOIN keeps users with no custom field values and leaves
            // Custom1 to Custom10 NULL for them.
            Sql(@"
            CREATE VIEW vw_PhotoBadgingHelper WITH SCHEMABINDING
            AS
	            SELECT 
		            DISTINCT Convert(varchar(20),user_side.SiteCode) + '-' + Convert(varchar(20),user_side.CardNumber) as RecordId ,
		            user_side.Id as UserId,
		            user_side.FirstName,
		            user_side.LastName,
                    user_side.FirstName + ' ' + user_side.LastName as FullName,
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
				            UserId) as cf_side on cf_side.UserId = user_side.Id");
        }
        
        /// <summary>
        /// Reverts to the view definition without FullName, so any query reading FullName fails
        /// once this has run.
        /// </summary>
        public override void Down()
        {
            // This uses the same existence guard as Up, and it is needed because Up left the view
            // in place.
            Sql(@"IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS
                    WHERE TABLE_NAME = 'vw_PhotoBadgingHelper')
                DROP VIEW vw_PhotoBadgingHelper");
            // Custom values are numbered per user by ascending field Id with ROW_NUMBER, then
            // pivoted by MAX(CASE ...) into one row per user. Values for fields 4, 9 and 15 land
            // in Custom1, Custom2 and Custom3; values past the tenth are not shown, and the same
            // CustomN can hold different fields for different users. Partitions comes from FOR XML
            // PATH(''), giving text like 'A, B, ' with a trailing separator, or NULL when the user
            // has none. SCHEMABINDING blocks altering or dropping referenced columns while the
            // view exists.
            Sql(@"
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
				            UserId) as cf_side on cf_side.UserId = user_side.Id");
        }
    }
}
