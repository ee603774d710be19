/*
 * Migration dropping the TimeStamp rowversion column from Administrators and restoring it on Down.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveTimestampfromadmin : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Administrators", "TimeStamp");
        }
        
        public override void Down()
        {
            // SQL Server fills rowversion values itself, so this non-nullable column needs no
            // default.
            AddColumn("dbo.Administrators", "TimeStamp", c => c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
        }
    }
}
