/*
 * Adds a nullable string column Conflict to dbo.Users on upgrade, and drops it with its data on
 * downgrade.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddConflictfieldtouser : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Users", "Conflict", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Users", "Conflict");
        }
    }
}
