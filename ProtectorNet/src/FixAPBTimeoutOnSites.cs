/*
 * Makes Sites.APBTimeOut nullable and turns stored zeros into null.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class FixAPBTimeoutOnSites : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Sites", "APBTimeOut", c => c.Int(nullable: true));
            // This runs after the alter because the column must accept null first.
            Sql("Update dbo.Sites Set APBTimeOut = null WHERE APBTimeOut = 0");
        }
        
        public override void Down()
        {
        }
    }
}
