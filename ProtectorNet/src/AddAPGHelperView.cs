/*
 * Recreates the vw_APGObjectView SQL view on upgrade and removes it on downgrade, through raw SQL.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddAPGHelperView : DbMigration
    {
        public override void Up()
        {
            // The guarded drop lets Up run even if the view already exists, since CREATE VIEW
            // fails on a name clash.
            Sql($@"IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS
                    WHERE TABLE_NAME = 'vw_APGObjectView')
                DROP VIEW vw_APGObjectView");
            // The LEFT JOINs keep groups that lack users, floors or readers, and such rows pass
            // the WHERE because their null DeletedOn matches; rows joined to soft-deleted users,
            // floors or readers are filtered out.
            Sql($@"
            CREATE VIEW vw_APGObjectView WITH SCHEMABINDING
            AS
                SELECT 
	                apg.Id as AccessPrivilegeGroup_Id,
	                apgr.ReaderId as Reader_Id,
	                apgf.FloorId as Floor_Id,
                    apgu.User_Id  as User_Id
                FROM
	                dbo.AccessPrivilegeGroups AS apg LEFT JOIN
	                dbo.AccessPrivilegeGroupUsers AS apgu ON apgu.AccessPrivilegeGroup_Id = apg.Id LEFT JOIN
					dbo.Users AS u on u.id = apgu.User_Id  LEFT JOIN
	                dbo.APGFloorAssignments AS apgf ON apgf.AccessPrivilegeGroupId = apg.Id LEFT JOIN
					dbo.Floors AS f ON f.Id = apgf.FloorId LEFT JOIN
	                dbo.APGReaderAssignments AS apgr ON apgr.AccessPrivilegeGroupId = apg.Id LEFT JOIN
					dbo.Readers AS r ON r.Id = apgr.ReaderId
				WHERE 
					apg.DeletedOn is null and r.DeletedOn is null and f.DeletedOn is null and u.DeletedOn is null
            ");


        }
        
        public override void Down()
        {
            // The same existence check lets Down succeed when the view is absent.
            Sql($@"IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS
                    WHERE TABLE_NAME = 'vw_APGObjectView')
                DROP VIEW vw_APGObjectView");

        }
    }
}
