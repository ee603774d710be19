/*
 * Adds two optional text columns, AlternateId1 and AlternateId2, to Users; Down removes both.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Addadditionaluseridcolumns : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Users", "AlternateId1", c => c.String(nullable: true));
            AddColumn("dbo.Users", "AlternateId2", c => c.String(nullable: true));
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse of the order Up added them.
            DropColumn("dbo.Users", "AlternateId2");
            DropColumn("dbo.Users", "AlternateId1");
        }
    }
}
