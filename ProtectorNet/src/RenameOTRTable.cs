/*
 * Renames the OneTimeRunTimeZones table to DoorOneTimeRunTimeZones, and back on rollback.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class RenameOTRTable : DbMigration
    {
        public override void Up()
        {
            // The new name has no schema prefix, and the table stays in dbo.
            RenameTable("dbo.OneTimeRunTimeZones", "DoorOneTimeRunTimeZones");
        }
        
        public override void Down()
        {
            RenameTable("dbo.DoorOneTimeRunTimeZones", "OneTimeRunTimeZones");
        }
    }
}
