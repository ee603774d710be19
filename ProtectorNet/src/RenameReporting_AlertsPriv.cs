/*
 * Renames the Reporting_Alerts permission to Reporting_MonitoringModule by inserting the new
 * permission, moving grants, deleting leftover grants and then removing the old permission.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class RenameReporting_AlertsPriv : DbMigration
    {
        public override void Up()
        {
            // The IF NOT EXISTS guard prevents a duplicate permission row on rerun.
            Sql("If Not Exists(Select name from AvailablePermissions where name='Reporting_MonitoringModule') INSERT INTO AvailablePermissions (Name,Category) Values ('Reporting_MonitoringModule','Reporting')");
            // The count matches both administrator and partition, so a grant moves unless that
            // same partition already holds Reporting_MonitoringModule.
            Sql("Update AdministratorPartitionPrivileges SET AvailablePermissionId = 'Reporting_MonitoringModule' WHERE AvailablePermissionId = 'Reporting_Alerts' AND  (SELECT Count(app.AvailablePermissionId) FROM AdministratorPartitionPrivileges app WHERE app.AdministratorId = AdministratorPartitionPrivileges.AdministratorId AND app.PartitionId = AdministratorPartitionPrivileges.PartitionId AND app.AvailablePermissionId = 'Reporting_MonitoringModule') = 0");
            // The Alerts grants left here are the ones whose partition already held the new
            // permission.
            Sql("Delete From AdministratorPartitionPrivileges WHERE AvailablePermissionId = 'Reporting_Alerts'");
            // This runs last, after no privilege rows still refer to the permission.
            Sql("Delete from AvailablePermissions WHERE Name = 'Reporting_Alerts'");
        }
        
        public override void Down()
        {
        }
    }
}
