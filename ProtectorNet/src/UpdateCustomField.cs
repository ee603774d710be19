/*
 * Replaces the surrogate Id key of UserDescriptionFieldValues with a composite key on
 * DescriptionFieldId and UserId, so each user has at most one value per field.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateCustomField : DbMigration
    {
        public override void Up()
        {
            // A table has only one primary key, so the old key is dropped first, and Id can be
            // dropped only after it is no longer the key; adding the composite key fails if
            // duplicate pairs exist.
            DropPrimaryKey("dbo.UserDescriptionFieldValues");
            AddPrimaryKey("dbo.UserDescriptionFieldValues", new[] { "DescriptionFieldId", "UserId" });
            DropColumn("dbo.UserDescriptionFieldValues", "Id");
        }
        
        public override void Down()
        {
            // The identity column is added first so existing rows get Id values before it becomes
            // the key again.
            AddColumn("dbo.UserDescriptionFieldValues", "Id", c => c.Int(nullable: false, identity: true));
            DropPrimaryKey("dbo.UserDescriptionFieldValues");
            AddPrimaryKey("dbo.UserDescriptionFieldValues", "Id");
        }
    }
}
