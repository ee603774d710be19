/*
 * Adds a nullable LDAPFieldId column to Cards, so existing cards get NULL; the next migration
 * turns this column into a foreign key.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddSupportformultipleldapcredentialconfigurations2 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Cards", "LDAPFieldId", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Cards", "LDAPFieldId");
        }
    }
}
