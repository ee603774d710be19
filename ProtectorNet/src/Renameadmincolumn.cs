/*
 * Renames the FullAccess flag on administrators to SystemAdmin by adding the new column, copying
 * its values and dropping the old one; Down does the reverse.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Renameadmincolumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Administrators", "SystemAdmin", c => c.Boolean(nullable: false));
            // The copy must run before the drop, or every flag value would be lost.
            Sql("Update dbo.Administrators set SystemAdmin=FullAccess");
            DropColumn("dbo.Administrators", "FullAccess");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Administrators", "FullAccess", c => c.Boolean(nullable: false));
            Sql("Update dbo.Administrators set FullAccess=SystemAdmin");
            DropColumn("dbo.Administrators", "SystemAdmin");
        }
    }
}
