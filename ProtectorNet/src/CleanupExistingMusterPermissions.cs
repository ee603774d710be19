/*
 * Replaces the Reporting_Muster permission with Reporting_APB: it ensures the new permission
 * exists, moves grants, deletes leftover grants, then deletes the old permission.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class CleanupExistingMusterPermissions : DbMigration
    {
        public override void Up()
        {
            // The NOT EXISTS guard keeps a rerun from inserting a duplicate permission.
            Sql("INSERT INTO AvailablePermissions SELECT 'Reporting_APB', 'Reporting' WHERE NOT EXISTS(SELECT Name From AvailablePermissions Where Name = 'Reporting_APB')");
            // A grant moves only when its administrator holds no Reporting_APB grant in any
            // partition; the count ignores the partition.
            Sql("Update AdministratorPartitionPrivileges SET AvailablePermissionId = 'Reporting_APB' WHERE AvailablePermissionId = 'Reporting_Muster' AND  (SELECT Count(app.AvailablePermissionId) FROM AdministratorPartitionPrivileges app WHERE app.AdministratorId = AdministratorPartitionPrivileges.AdministratorId AND app.AvailablePermissionId = 'Reporting_APB') = 0");
            // Any Muster rows still here belong to administrators who already had APB.
            Sql("Delete From AdministratorPartitionPrivileges WHERE AvailablePermissionId = 'Reporting_Muster'");
            Sql("Delete from AvailablePermissions WHERE Name = 'Reporting_Muster'");
        }
        
        /// <summary>
        /// Down is empty, so reverting restores neither the old permission nor its grants.
        /// </summary>
        public override void Down()
        {
        }
    }
}
