/*
 * Links Cards.LDAPFieldId to LDAPCredentialConfigurationItems.Id using the column and table from
 * the two earlier migrations; Up fails if any card holds a non-null LDAPFieldId with no matching
 * Id.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddSupportformultipleldapcredentialconfigurations3 : DbMigration
    {
        public override void Up()
        {
            AddForeignKey("dbo.Cards", "LDAPFieldId", "dbo.LDAPCredentialConfigurationItems", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Cards", "LDAPFieldId", "dbo.LDAPCredentialConfigurationItems");
        }
    }
}
