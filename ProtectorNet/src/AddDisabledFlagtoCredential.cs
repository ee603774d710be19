/*
 * Adds a non-null Disabled flag to dbo.Credentials on upgrade, defaulting to false so existing
 * rows get a value; downgrade drops it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDisabledFlagtoCredential : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Credentials", "Disabled", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Credentials", "Disabled");
        }
    }
}
