/*
 * Adds integer source columns to AccessPrivilegeGroups and Users, and Down drops them in reverse
 * order.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddSourceFieldstoUserandGroups : DbMigration
    {
        public override void Up()
        {
            // Both columns are non-nullable, so the default 0 fills every existing group and user
            // row during the migration.
            AddColumn("dbo.AccessPrivilegeGroups", "GroupSource", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AddColumn("dbo.Users", "UserSource", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Users", "UserSource");
            DropColumn("dbo.AccessPrivilegeGroups", "GroupSource");
        }
    }
}
