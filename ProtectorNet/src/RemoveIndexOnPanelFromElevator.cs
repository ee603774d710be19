/*
 * Drops the IndexOnPanel column from Elevators, and re-adds it on rollback as a required int.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveIndexOnPanelFromElevator : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Elevators", "IndexOnPanel");
        }
        
        public override void Down()
        {
            // The values removed by Up are not brought back.
            AddColumn("dbo.Elevators", "IndexOnPanel", c => c.Int(nullable: false));
        }
    }
}
