/*
 * Adds a Disabled flag to Users, and Down drops it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AdddisabledFlagtoUser : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable, and this call sets no default value.
            AddColumn("dbo.Users", "Disabled", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Users", "Disabled");
        }
    }
}
