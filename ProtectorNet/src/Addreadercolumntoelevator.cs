/*
 * Gives Elevators an optional ReaderId column that references Readers.Id, and removes both on
 * rollback.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class Addreadercolumntoelevator : DbMigration
    {
        public override void Up()
        {
            // Because the column is nullable, existing elevators start with no reader.
            AddColumn("dbo.Elevators", "ReaderId", c => c.Int(nullable: true));
            AddForeignKey("dbo.Elevators", "ReaderId", "dbo.Readers", "Id");
        }
        
        public override void Down()
        {
            // The key is dropped before the column because the constraint depends on it.
            DropForeignKey("dbo.Elevators", "ReaderId", "dbo.Readers");
            DropColumn("dbo.Elevators", "ReaderId");
        }
    }
}
